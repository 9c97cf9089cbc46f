/*
 * Awake publishes this as Instance and keeps its own AudioSource; PlayExplosion plays the
 * serialized explosion clip on it as a one-shot.
 */
using UnityEngine;

namespace Game {
    public class SoundManager : MonoBehaviour {
        public static SoundManager Instance;
        public AudioSource audioComponent;
        [SerializeField] AudioClip explosion;

        void Awake() {
            Instance = this;
            audioComponent = GetComponent<AudioSource>();
        }

        public void PlayExplosion() {
            audioComponent.PlayOneShot(explosion);
        }
    }
}
