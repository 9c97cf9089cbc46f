using UnityEngine;

namespace Game {
    // A part that breaks off when its joint is released
    public class VehiclePart : MonoBehaviour {
        public Joint2D joint;

        void Awake() {
            joint = GetComponent<Joint2D>();
        }
    }
}
