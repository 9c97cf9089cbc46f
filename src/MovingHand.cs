/*
 * An empty marker component; the scene's MovingHand object carries it.
 */
using UnityEngine;

namespace Game {
    public class MovingHand : MonoBehaviour {
    }
}
