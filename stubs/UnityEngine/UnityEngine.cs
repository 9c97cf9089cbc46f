// Stand-in for the Unity engine: no physics, rendering or sound. Unity's names for the members
// the game's scripts call; Engine plays the player loop that Unity does not expose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        bool destroyed;
        public virtual string name { get; set; }
        internal virtual bool alive => !destroyed;
        internal virtual void Kill() => destroyed = true;
        public static implicit operator bool(Object obj) => obj != null && obj.alive;

        // Prefabs are blank placeholders here, so no components are copied
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject obj = new GameObject(original.name + "(Clone)");
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            return obj;
        }

        public static void Destroy(Object obj, float t = 0) {
            if (t > 0) Engine.destroys.Add((obj, Time.time + t));
            else obj.Kill();
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type) {
            Component[] found = Engine.objects.Where(o => o.activeSelf).SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
            Array result = Array.CreateInstance(type, found.Length);
            Array.Copy(found, result, found.Length);
            return (Object[])result;
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Engine.objects.Add(this);
            foreach (Type type in components)
                AddComponent(type);
        }

        public Component AddComponent(Type type) {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.activeSelf && o.name == name);

        // Calls the named method on each component; inactive objects get no messages
        public void SendMessage(string methodName, object value = null) {
            if (!activeSelf) return;
            foreach (Component c in components.ToArray()) {
                MethodInfo method = c.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                method?.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        internal override void Kill() {
            base.Kill();
            Engine.objects.Remove(this);
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Kill();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool alive => base.alive && gameObject.alive;
        internal override void Kill() { base.Kill(); gameObject.components.Remove(this); }

        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() =>
            GetComponents<T>().Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
        public T GetComponentInParent<T>() =>
            GetComponent<T>() != null || transform.parent == null ? GetComponent<T>() : transform.parent.GetComponentInParent<T>();
    }

    public class Transform : Component {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation;

        public Transform parent {
            get => parentTransform;
            set { parentTransform?.children.Remove(this); parentTransform = value; value?.children.Add(this); }
        }

        // No rotation or scale: the parent's position plus localPosition
        public Vector3 position {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        public void StartCoroutine(string methodName) =>
            Engine.Run(this, methodName, (IEnumerator)GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(this, null));
        public void StartCoroutine(IEnumerator routine) => Engine.Run(this, null, routine);
    }

    public class Rigidbody2D : Component {
        public Vector2 centerOfMass, totalForce;
        public float mass = 1, drag, angularDrag;
        public void AddForce(Vector2 force) => totalForce += force;
    }

    public class Collider2D : Behaviour {
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }
    public class EdgeCollider2D : Collider2D { }
    public class PolygonCollider2D : Collider2D { }

    public class Joint2D : Behaviour {
        public Rigidbody2D connectedBody;
    }
    public class FixedJoint2D : Joint2D { }
    public class HingeJoint2D : Joint2D { }
    public class WheelJoint2D : Joint2D {
        public JointMotor2D motor;
        public JointSuspension2D suspension;
    }
    public struct JointMotor2D { public float motorSpeed, maxMotorTorque; }
    public struct JointSuspension2D { public float dampingRatio, angle, frequency; }

    public class Collision2D {
        public Transform transform;
        public ContactPoint2D[] contacts;
    }
    public struct ContactPoint2D { public Vector2 point, relativeVelocity; }

    public static class Physics2D {
        static HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true) {
            if (ignore) ignored.Add((a, b));
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }
        public static bool GetIgnoreCollision(Collider2D a, Collider2D b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
    }

    public class SpriteRenderer : Component {
        public int sortingOrder;
    }

    public class Camera : Behaviour {
        public static Camera main => ((Camera[])FindObjectsOfType(typeof(Camera))).FirstOrDefault(c => c.CompareTag("MainCamera"));
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public bool mute, isPlaying;
        public float pitch = 1;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => isPlaying = true;
    }

    public static class AudioListener {
        public static float volume = 1;
    }

    public static class Time {
        public static float time, timeScale = 1, fixedDeltaTime = 0.02f;
    }

    public static class Mathf {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class LayerMask {
        // The project's settings add their layers after Unity's first
        public static readonly List<string> layers = new List<string> { "Default" };
        public static int NameToLayer(string layerName) => layers.IndexOf(layerName);
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float sqrMagnitude => x * x + y * y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static float Distance(Vector2 a, Vector2 b) => ((Vector3)a - b).magnitude;
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : new Vector3();
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion { }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }

    public class WaitForFixedUpdate { }
    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // The player loop: load a scene, play it, step its physics
    public static class Engine {
        class Routine { public MonoBehaviour owner; public string name; public IEnumerator body; public float resumeAt; }
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static List<Routine> routines = new List<Routine>();

        public static void Load() {
            foreach (GameObject obj in objects.ToArray())
                obj.Kill();
            destroys.Clear();
            routines.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
        }

        public static void Play() {
            foreach (GameObject obj in objects.ToArray())
                obj.SendMessage("Awake");
            foreach (GameObject obj in objects.ToArray())
                obj.SendMessage("Start");
        }

        public static void Step(int n) {
            for (int i = 0; i < n; i++) {
                Time.time += Time.fixedDeltaTime;
                foreach (Routine r in routines.ToArray())
                    if (routines.Contains(r) && Due(r.resumeAt)) Resume(r);
                foreach (GameObject obj in objects.ToArray())
                    obj.SendMessage("LateUpdate");
                foreach (var d in destroys.ToArray())
                    if (Due(d.at)) { destroys.Remove(d); d.obj.Kill(); }
            }
        }

        internal static void Run(MonoBehaviour owner, string name, IEnumerator body) {
            Routine r = new Routine { owner = owner, name = name, body = body };
            routines.Add(r);
            Resume(r);
        }

        // Runs a coroutine up to its next yield: a WaitForSeconds resumes once Time.time has gone
        // that far, anything else at the next physics step
        static void Resume(Routine r) {
            if (!r.body.MoveNext()) routines.Remove(r);
            else r.resumeAt = Time.time + (r.body.Current is WaitForSeconds w ? w.seconds : 0);
        }

        // Float steps add up to a little less than the sum
        static bool Due(float at) => Time.time + 1e-4f >= at;
    }
}
