// Stand-in for the Unity engine: no physics, rendering or sound; Engine plays its player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object {
    bool destroyed;
    internal virtual void Kill() => destroyed = true;
    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed && !(obj is Component c && !c.gameObject);

    // Prefabs are blank placeholders here, so no components are copied
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
        GameObject obj = new GameObject(original.name + "(Clone)");
        (obj.transform.position, obj.transform.rotation) = (position, rotation);
        return obj;
    }

    /// <summary>
    /// Destroy with no delay kills at once, because the coroutine runs to its first yield
    /// immediately; Unity waits until the end of the frame. Destroying a GameObject here also
    /// leaves its children in the scene, whereas Unity destroys them too.
    /// </summary>
    public static void Destroy(Object obj, float t = 0) => Engine.Run(null, null, Engine.Kill(obj, t));
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();

    public static Object[] FindObjectsOfType(Type type) {
        Component[] found = Engine.objects.Where(o => o.activeSelf).SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
        Object[] result = (Object[])Array.CreateInstance(type, found.Length);
        found.CopyTo(result, 0);
        return result;
    }
}

public class GameObject : Object {
    internal List<Component> components = new();
    public string name, tag = "Untagged";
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

    /// <summary>
    /// Unity calls Awake at once on a component added to an active object; here Awake only runs
    /// when Engine.Play sends it.
    /// </summary>
    public Component AddComponent(Type type) {
        Component component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    /// <summary>
    /// Only sets the flag: no OnEnable or OnDisable is sent, unlike Unity.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.activeSelf && o.name == name);

    /// <summary>
    /// A method that no component has is skipped silently, where Unity by default logs an error for
    /// a message without a receiver.
    /// </summary>
    public void SendMessage(string methodName, object value = null) {
        if (!activeSelf) return;
        foreach (Component c in components.ToArray())
            c.GetType().GetMethod(methodName, Engine.Any)?.Invoke(c, value == null ? null : new[] { value });
    }

    internal override void Kill() { base.Kill(); Engine.objects.Remove(this); }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;
    public string name => gameObject.name;
    internal override void Kill() { base.Kill(); gameObject.components.Remove(this); }

    public bool CompareTag(string tag) => gameObject.tag == tag;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
    public T[] GetComponentsInChildren<T>() =>
        GetComponents<T>().Concat(transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    public T GetComponentInParent<T>() =>
        GetComponent<T>() ?? (transform.parent ? transform.parent.GetComponentInParent<T>() : default);
}

public class Transform : Component {
    public Transform parent;
    public Vector3 localPosition;
    public Quaternion rotation;
    internal Transform[] children => Engine.objects.Select(o => o.transform).Where(t => t.parent == this).ToArray();

    // No rotation or scale
    public Vector3 position {
        get => parent ? parent.position + localPosition : localPosition;
        set => localPosition = parent ? value - parent.position : value;
    }
}

public class Behaviour : Component { public bool enabled = true; }

public class MonoBehaviour : Behaviour {
    /// <summary>
    /// Coroutines keep running here after their owner's object is deactivated or destroyed, whereas
    /// Unity stops them then.
    /// </summary>
    public void StartCoroutine(string methodName) =>
        Engine.Run(this, methodName, (IEnumerator)GetType().GetMethod(methodName, Engine.Any).Invoke(this, null));
    public void StartCoroutine(IEnumerator routine) => Engine.Run(this, null, routine);
    public void StopCoroutine(string methodName) => Engine.routines.RemoveAll(r => r.owner == this && r.name == methodName);
}

public class Rigidbody2D : Component {
    public Vector2 centerOfMass, totalForce;
    public float mass = 1, drag, angularDrag;
    /// <summary>
    /// Only adds to totalForce, which nothing clears or applies; in Unity the force moves the body
    /// at the next physics step.
    /// </summary>
    public void AddForce(Vector2 force) => totalForce += force;
}

public class Collider2D : Behaviour {
    public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
}
public class EdgeCollider2D : Collider2D { }
public class PolygonCollider2D : Collider2D { }

public class Joint2D : Behaviour { public Rigidbody2D connectedBody; }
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
    static HashSet<(Collider2D, Collider2D)> ignored = new();

    public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true) {
        ignored.Remove((b, a));
        if (ignore) ignored.Add((a, b));
        else ignored.Remove((a, b));
    }
    public static bool GetIgnoreCollision(Collider2D a, Collider2D b) => ignored.Contains((a, b)) || ignored.Contains((b, a));
}

public class SpriteRenderer : Component { public int sortingOrder; }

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

public static class AudioListener { public static float volume = 1; }
public static class Time { public static float time, timeScale = 1, fixedDeltaTime = 0.02f; }
public static class Mathf { public static float Abs(float f) => Math.Abs(f); }
public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

public static class LayerMask {
    // The project's settings add theirs
    public static readonly List<string> layers = new() { "Default" };
    public static int NameToLayer(string layerName) => layers.IndexOf(layerName);
}

public struct Vector2(float x, float y) {
    public float x = x, y = y;
    public float sqrMagnitude => x * x + y * y;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static float Distance(Vector2 a, Vector2 b) => ((Vector3)a - b).magnitude;
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
}

public struct Vector3(float x, float y, float z) {
    public float x = x, y = y, z = z;
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : new();
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
}

public struct Quaternion { }
public class SerializeField : Attribute { }
public class HideInInspector : Attribute { }
public class WaitForFixedUpdate { }
public class WaitForSeconds(float seconds) { internal float seconds = seconds; }

// The player loop: load a scene, play it, step its physics
public static class Engine {
    internal record Routine(MonoBehaviour owner, string name, IEnumerator body) { public float resumeAt; }
    internal const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    internal static List<GameObject> objects = new();
    internal static List<Routine> routines = new();

    public static void Load() {
        objects.ToList().ForEach(o => o.Kill());
        routines.Clear();
        (Time.time, Time.timeScale, Time.fixedDeltaTime) = (0, 1, 0.02f);
    }

    public static void Play() {
        Send("Awake");
        Send("Start");
    }

    static void Send(string message) => objects.ToList().ForEach(o => o.SendMessage(message));

    /// <summary>
    /// Each step only resumes coroutines and sends LateUpdate; no Update, FixedUpdate or physics
    /// runs, unlike Unity's player loop.
    /// </summary>
    public static void Step(int n) {
        for (int i = 0; i < n; i++) {
            Time.time += Time.fixedDeltaTime;
            // Float steps add up a little short of the waits
            foreach (Routine r in routines.ToArray())
                if (routines.Contains(r) && Time.time + 1e-4f >= r.resumeAt) Resume(r);
            Send("LateUpdate");
        }
    }

    internal static void Run(MonoBehaviour owner, string name, IEnumerator body) {
        Routine r = new Routine(owner, name, body);
        routines.Add(r);
        Resume(r);
    }

    // Up to the next yield: WaitForSeconds waits in game time, the rest for the next step
    static void Resume(Routine r) {
        if (!r.body.MoveNext()) routines.Remove(r);
        else r.resumeAt = Time.time + (r.body.Current is WaitForSeconds w ? w.seconds : 0);
    }

    internal static IEnumerator Kill(Object obj, float t) {
        if (t > 0) yield return new WaitForSeconds(t);
        obj.Kill();
    }
}
