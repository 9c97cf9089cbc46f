using UnityEngine;

namespace Game {
    // A stickman's joints: the driver's arms hold the car
    public class Ragdoll : MonoBehaviour {
        public bool driver;
        public HingeJoint2D stickArmRight, stickArmLeft;
        public Transform stickHead;
    }
}
