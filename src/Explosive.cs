/*
 * Blows up when it touches anything not tagged Ground, unless the level is already over or
 * completed. Explode spawns a timed effect and pushes every Rigidbody2D within the radius outward
 * with a force that falls off in a straight line. It crashes any vehicle hit, sets the sound pitch
 * by the level's slow-motion flag, then deactivates itself.
 */
using UnityEngine;

namespace Game {
    //Explosion
    public class Explosive : MonoBehaviour {

        [SerializeField] float explosionPower = 1000;
        [SerializeField] float explosionRadius = 5;
        [SerializeField] GameObject explosionPrefab;
        GameObject explosion;
        Rigidbody2D[] all_rigidbodies;

        void Start() {

        }
        void OnCollisionEnter2D(Collision2D coll) {

            if (LevelManager.Instance) {
                if (LevelManager.Instance.gameOver || LevelManager.Instance.completed)
                    return;
            }

            // Ground contacts are ignored so the object can rest on the ground.
            if (!coll.transform.CompareTag("Ground")) {
                Explode(transform.position, explosionRadius);
            }

        }

        void Explode(Vector3 center, float radius) {
            // The effect is placed 0.5 units lower on z than this object.
            GameObject explosion = Instantiate(explosionPrefab, transform.position + new Vector3(0, 0, -0.5f), explosionPrefab.transform.rotation);
            Destroy(explosion, 3);
            all_rigidbodies = FindObjectsOfType(typeof(Rigidbody2D)) as Rigidbody2D[];
            foreach (Rigidbody2D body in all_rigidbodies) {
                // Distance is measured from this object, and bodies destroyed in the meantime are
                // skipped.
                if (body != null && Vector2.Distance(body.transform.position, transform.position) <= explosionRadius) {
                    // Scaling by mass gives light and heavy bodies about the same change in speed.
                    AddExplosionForce(body, explosionPower * body.mass, center, radius);

                    if (body.GetComponent<Vehicle>() != null) {
                        body.GetComponent<Vehicle>().Crash(true);
                    }
                    if (body.GetComponent<DemoVehicle>() != null) {
                        body.GetComponent<DemoVehicle>().Crash(true);
                    }
                }
            }
            if (LevelManager.Instance && LevelManager.Instance.slowMo) {
                SoundManager.Instance.audioComponent.pitch = .5f;
            }
            else
                SoundManager.Instance.audioComponent.pitch = 1f;
            SoundManager.Instance.PlayExplosion();
            // Deactivating stops further collisions from setting off a second explosion.
            gameObject.SetActive(false);
        }
        // Apply a physics force on the objects
        public static void AddExplosionForce(Rigidbody2D body, float expForce, Vector3 expPosition, float expRadius) {
            Vector3 dir = (body.transform.position - expPosition);
            // With a radius of 5, a body 2 units away gets a falloff of 1 - 2/5 = 0.6. Z
            // differences count toward the distance.
            float falloff = 1 - (dir.magnitude / expRadius);
            if (falloff <= 0) {
                falloff = 0;
            }

            // A body exactly at the centre has a zero direction and gets no force.
            body.AddForce(dir.normalized * expForce * falloff);
        }
    }
}
