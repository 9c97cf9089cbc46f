using UnityEngine;

namespace Game {
    // The hand that shows the player how to play
    public class MovingHand : MonoBehaviour {
    }
}
