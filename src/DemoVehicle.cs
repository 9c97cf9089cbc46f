/*
 * Drives a physics car with a stickman ragdoll riding in it. Awake gathers the wheel joints,
 * vehicle parts and driver ragdoll and starts the engine ramp, and Start resets audio and time
 * settings and joins the stickman's arms to the car. The active property switches between two
 * fixed-step coroutines that ramp one shared motor struct up or down and push it to every wheel.
 * Ground and NPC collisions share a short debounce flag, and Crash detaches the wheels, cabin,
 * arms and optionally the parts, then sets up the stickman to fly free.
 */
using System.Collections;
using UnityEngine;

namespace Game {
    // This class deals with wheel rotation and Car and Stickman behavior
    public class DemoVehicle : MonoBehaviour {
        /// <summary>
        /// motorSpeed is the target magnitude; the ramp drives the motor speed negative, toward
        /// -motorSpeed.
        /// </summary>
        [SerializeField] float motorSpeed = 750f, maxMotorTorque = 50f, suspensionFrequency = 7f;
        [SerializeField] Transform centerOfMass;
        VehiclePart[] vehicleParts;
        [SerializeField] EdgeCollider2D cabin;
        [SerializeField] GameObject[] crashEffects;
        [SerializeField] GameObject hitEffect;

        // Running state
        bool Active;

        // Each assignment stops the other ramp before it starts its own
        public bool active {
            get { return Active; }
            set {
                Active = value;
                StopCoroutine(value ? "Brake" : "Accelerate");
                if (value)
                    StartCoroutine("Accelerate");
                else
                    StartCoroutine("Brake");
            }
        }

        Vector3 spawnEffectPos;
        /// <summary>
        /// Set for 0.2 s after a ground or NPC contact so that repeated contacts in that window are
        /// ignored.
        /// </summary>
        bool justHit;

        Rigidbody2D body;
        [HideInInspector]
        public Ragdoll pRagdoll;
        Body[] stickParts;

        // Wheel info
        WheelJoint2D[] wheels;
        /// <summary>
        /// JointMotor2D is a struct, so a change to this copy reaches a wheel only when it is
        /// assigned to that joint's motor again.
        /// </summary>
        JointMotor2D jointMotor;
        JointSuspension2D jointSuspension;
        float hitForce;

        // Is the car respawning?
        [HideInInspector]
        public bool restarting;

        void Awake() {
            // Acquire components
            body = GetComponent<Rigidbody2D>();
            // Rigidbody2D.centerOfMass is in local space, so the marker's local position is used,
            // which assumes it is a direct child of this object.
            body.centerOfMass = centerOfMass.localPosition;

            wheels = GetComponents<WheelJoint2D>();

            // The children's parts are kept so that Crash can disable their joints.
            vehicleParts = GetComponentsInChildren<VehiclePart>();

            // Initialize the wheels
            jointMotor.motorSpeed = 0;
            jointMotor.maxMotorTorque = maxMotorTorque;

            jointSuspension.dampingRatio = 0.3f;
            jointSuspension.angle = 90;
            jointSuspension.frequency = suspensionFrequency;

            // Assumes the project defines this layer; NameToLayer returns -1 for an unknown name.
            cabin.gameObject.layer = LayerMask.NameToLayer("StickmanCarBounds");

            foreach (WheelJoint2D wj in wheels) {
                wj.suspension = jointSuspension;
                wj.motor = jointMotor;
            }

            // The player is in control
            active = true;

            // Get stickman components
            Ragdoll[] ragDolls = GetComponentsInChildren<Ragdoll>();
            // The first ragdoll flagged as driver is used, so the lookup below needs at least one.
            foreach (Ragdoll r in ragDolls) {
                if (r.driver) {
                    pRagdoll = r;
                    break;
                }
            }
            stickParts = pRagdoll.GetComponentsInChildren<Body>();

            foreach (Body w in stickParts) {
                if (w.gameObject.name == "Hand_r2" || w.gameObject.name == "Hand_l2") {
                    // Each hand must carry a FixedJoint2D; linking it to the car body keeps the
                    // hands on the car.
                    w.gameObject.GetComponent<FixedJoint2D>().connectedBody = body;
                    Debug.Log("Hand");
                }
            }

        }

        void Start() {
            MusicManager.Instance.audioComponent.mute = false;
            if (!MusicManager.Instance.audioComponent.isPlaying) {
                MusicManager.Instance.audioComponent.Play();
            }

            // The player's sound setting mutes or unmutes all audio through the listener.
            AudioListener.volume = PlayerData.Instance.sound ? 1 : 0;
            SoundManager.Instance.audioComponent.Stop();
            SoundManager.Instance.audioComponent.pitch = 1;

            Time.timeScale = 1;
            // Resets any slow-motion left from an earlier run, using the same step that
            // SlowMoEffect restores.
            Time.fixedDeltaTime = 0.017f;

            // Passing false turns collisions between each stickman part and the car's polygon
            // collider back on.
            foreach (Body b in stickParts)
                Physics2D.IgnoreCollision(b.GetComponent<Collider2D>(), gameObject.GetComponent<PolygonCollider2D>(), false);

            // Connect the 'arms' of the stickman to the car body
            pRagdoll.stickArmRight.connectedBody = body;
            pRagdoll.stickArmLeft.connectedBody = body;


        }

        void OnTriggerEnter2D(Collider2D col) {
            if (col.transform.tag == "Finish") {
                // Going inactive starts the Brake ramp.
                active = false;
            }
        }

        void OnCollisionEnter2D(Collision2D col) {
            if (col.transform.tag == "Ground" && !justHit) {
                StartCoroutine(IgnoreCollision(0.2f));
                Vector2 colPos = col.contacts[0].point;
                // The squared relative speed, so the threshold of 30 below is a speed of about 5.5
                // units per second.
                hitForce = col.contacts[0].relativeVelocity.sqrMagnitude;
                StartCoroutine(ParticleEffect(hitEffect, colPos, 2f));

                if (hitForce > 30) {
                    FindObjectOfType<MovingHand>()?.gameObject.SetActive(false);
                    // The camera switches to following the ground object that was hit.
                    Camera.main.GetComponent<Camera2DFollow>().target = col.transform;
                    StartCoroutine(SlowMoEffect(0.8f, 0.25f));
                }
            }

            if (col.transform.tag == "NPC" && !justHit) {
                // NPC contacts share the 0.2 s debounce with ground hits.
                StartCoroutine(IgnoreCollision(0.2f));
                Ragdoll NPC = col.transform.GetComponent<Body>().pRagDoll;
            }
        }
        public void Crash(bool breakParts) {
            foreach (WheelJoint2D wj in wheels)
                wj.enabled = false;

            // Turn it off when crashed
            cabin.enabled = false;
            pRagdoll.stickArmLeft.enabled = false;
            pRagdoll.stickArmRight.enabled = false;

            // The camera follows the stickman's head from now on.
            FindObjectOfType<Camera2DFollow>().target = pRagdoll.stickHead;

            spawnEffectPos = transform.position;

            CrashEffect();

            if (breakParts) {
                // With breakParts set, every part loses its joint and falls away from the car.
                foreach (VehiclePart vp in vehicleParts)
                    vp.joint.enabled = false;
            }

            foreach (Body b in stickParts) {
                // Drag is set on each part of the thrown stickman, which is then drawn above the
                // car and moved to the dismounted layer.
                b.GetComponent<Rigidbody2D>().drag = 0.2f;
                b.GetComponent<Rigidbody2D>().angularDrag = 1f;
                b.GetComponent<SpriteRenderer>().sortingOrder = b.GetComponent<SpriteRenderer>().sortingOrder + 3;
                b.gameObject.layer = LayerMask.NameToLayer("StickmanDismounted");

                // Collisions between this part and the collider on the cabin's rigidbody are
                // turned off so the stickman can leave the car.
                Physics2D.IgnoreCollision(b.GetComponent<Collider2D>(), cabin.attachedRigidbody.GetComponent<Collider2D>(), true);


                foreach (GameObject item in b.bones)
                    item.GetComponent<SpriteRenderer>().sortingOrder = item.GetComponent<SpriteRenderer>().sortingOrder + 4;

                if (PlayerData.Instance.slowMo)
                    StartCoroutine(SlowMoEffect(0.8f, 0.25f));
            }
        }
        /// <summary>
        /// Each prefab is spawned at the position saved by Crash and destroyed 8 seconds later.
        /// </summary>
        void CrashEffect() {
            GameObject[] crashEffect = new GameObject[crashEffects.Length];
            int i = 0;
            foreach (GameObject obj in crashEffects) {
                crashEffect[i] = Instantiate(obj, spawnEffectPos, obj.transform.rotation);
                Destroy(crashEffect[i], 8);
                i++;
            }
        }

        IEnumerator ParticleEffect(GameObject obj, Vector3 pos, float time) {
            // Uses the pool, so the object is returned after time scaled seconds instead of
            // destroyed.
            GameObject particlesObj = SimplePool.Spawn(obj, pos, obj.transform.rotation);

            yield return new WaitForSeconds(time);
            SimplePool.Despawn(particlesObj);
        }

        // Acceleration effect on engine
        IEnumerator Accelerate() {
            // Starting at 0 with a 0.017 s step, the first step gives -4.25. As the speed grows
            // negative the factor (1 - speed/motorSpeed) grows above 1, so the ramp speeds up
            // until the magnitude reaches motorSpeed.
            while (Mathf.Abs(jointMotor.motorSpeed) < motorSpeed) {
                jointMotor.motorSpeed -= 250f * (1 - jointMotor.motorSpeed / motorSpeed) * Time.fixedDeltaTime;

                // Apply motor to wheels
                foreach (WheelJoint2D wj in wheels) {
                    wj.suspension = jointSuspension;
                    wj.motor = jointMotor;
                }

                yield return new WaitForFixedUpdate() ;
            }
        }
        // Deceleration effect on engine
        IEnumerator Brake() {
            // Each step adds a positive amount while the speed is negative. The factor falls
            // toward 1 as the speed nears zero, and the last step can overshoot above zero.
            while (jointMotor.motorSpeed < 0) {
                jointMotor.motorSpeed += 250f * (1 - jointMotor.motorSpeed / motorSpeed) * Time.fixedDeltaTime;

                foreach (WheelJoint2D wj in wheels) {
                    wj.motor = jointMotor;
                }

                yield return new WaitForFixedUpdate() ;
            }

            // Make sure the car has stopped moving altogether
            jointMotor.motorSpeed = 0;

            foreach (WheelJoint2D wj in wheels) {
                wj.motor = jointMotor;
            }
        }

        IEnumerator IgnoreCollision(float Length) {
            this.justHit = true;
            yield return new WaitForSeconds(Length);
            this.justHit = false;
        }

        public IEnumerator SlowMoEffect(float Length, float Scale) {
            Time.timeScale = Scale;
            // The physics step shrinks with the time scale, so the simulation keeps about the same
            // number of steps per real second: 0.25 × 0.02 = 0.005 s. WaitForSeconds counts scaled
            // time, so 0.8 s lasts 3.2 s of real time at a scale of 0.25.
            Time.fixedDeltaTime = Time.timeScale * 0.02f;
            yield return new WaitForSeconds(Length);
            // Restores full speed and the default 0.017 s step whatever the settings were before.
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.017f;
        }
    }
}
