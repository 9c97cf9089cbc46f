/*
 * Holds the game-over, completed and slow-motion flags; Awake publishes this as Instance.
 */
using UnityEngine;

namespace Game {
    public class LevelManager : MonoBehaviour {
        public static LevelManager Instance;
        public bool gameOver, completed, slowMo;

        void Awake() {
            Instance = this;
        }
    }
}
