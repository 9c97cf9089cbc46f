/*
 * Sound and slow motion start on; Awake publishes this as Instance.
 */
using UnityEngine;

namespace Game {
    // The player's settings
    public class PlayerData : MonoBehaviour {
        public static PlayerData Instance;
        public bool sound = true, slowMo = true;

        void Awake() {
            Instance = this;
        }
    }
}
