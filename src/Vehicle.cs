/*
 * Crash disables each WheelJoint2D on this object and, with breakParts, the joint of every
 * VehiclePart on it or below it.
 */
using UnityEngine;

namespace Game {
    public class Vehicle : MonoBehaviour {
        public void Crash(bool breakParts) {
            foreach (WheelJoint2D wj in GetComponents<WheelJoint2D>())
                wj.enabled = false;

            if (breakParts) {
                foreach (VehiclePart vp in GetComponentsInChildren<VehiclePart>())
                    vp.joint.enabled = false;
            }
        }
    }
}
