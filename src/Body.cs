/*
 * A stickman part with its bones; Awake finds the Ragdoll on itself or the nearest ancestor.
 */
using UnityEngine;

namespace Game {
    // One part of a stickman
    public class Body : MonoBehaviour {
        [HideInInspector]
        public Ragdoll pRagDoll;
        public GameObject[] bones;

        void Awake() {
            pRagDoll = GetComponentInParent<Ragdoll>();
        }
    }
}
