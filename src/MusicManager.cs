/*
 * Awake publishes this as Instance and keeps the AudioSource on the same object.
 */
using UnityEngine;

namespace Game {
    public class MusicManager : MonoBehaviour {
        public static MusicManager Instance;
        public AudioSource audioComponent;

        void Awake() {
            Instance = this;
            audioComponent = GetComponent<AudioSource>();
        }
    }
}
