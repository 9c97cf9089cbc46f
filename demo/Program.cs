/*
 * Builds the demo scene, wakes it, then carries out one command per input line and prints a status
 * line after each. Build makes the managers, ground, finish, an NPC, the car, a driver whose head
 * and hands are child parts, a camera that follows the car, and a bomb. The car's two wheel joints
 * are bound to child wheels. Private fields are then set by reflection. Build must come before
 * Engine.Play so that Awake and Start see the whole scene. Run finds its object by name and
 * delivers collisions and triggers to the car or the bomb through SendMessage.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Game;

// The host's part: builds the scene, wakes it and carries out one event a line of input
public static class Program {
    /// <summary>
    /// Set by Build and read by Run and Main; each Build replaces them with the new scene's
    /// objects.
    /// </summary>
    static GameObject car, bomb;

    public static void Build() {
        // Load kills every object and coroutine and resets Time, so Build can run again on a fresh
        // scene, as each test does.
        Engine.Load();
        // The project's layers, as its tag manager settings declare them
        foreach (string layer in new[] { "StickmanCarBounds", "StickmanDismounted" })
            if (LayerMask.NameToLayer(layer) < 0) LayerMask.layers.Add(layer);
        new GameObject("Music", typeof(AudioSource), typeof(MusicManager));
        new GameObject("Sound", typeof(AudioSource), typeof(SoundManager));
        new GameObject("Managers", typeof(PlayerData), typeof(LevelManager));
        new GameObject("MovingHand", typeof(MovingHand));
        new GameObject("Ground", typeof(EdgeCollider2D)).tag = "Ground";
        new GameObject("Finish", typeof(EdgeCollider2D)).tag = "Finish";
        // The NPC stands at x 10 and carries its own Ragdoll, so its Body finds that Ragdoll on
        // itself in Awake.
        Make("NPC", 10, null, typeof(Ragdoll), typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(Body)).tag = "NPC";

        car = Make("Car", 0, null, typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(WheelJoint2D), typeof(WheelJoint2D), typeof(DemoVehicle));
        car.tag = "Player";
        DemoVehicle vehicle = car.GetComponent<DemoVehicle>();
        // GetComponents keeps the adding order, so index 0 is the back wheel's joint and index 1
        // the front's; Main prints the first.
        WheelJoint2D[] wheels = vehicle.GetComponents<WheelJoint2D>();
        foreach ((int i, string name) in new[] { (0, "WheelBack"), (1, "WheelFront") })
            wheels[i].connectedBody = Make(name, 0, car, typeof(Rigidbody2D), typeof(HingeJoint2D), typeof(VehiclePart)).GetComponent<Rigidbody2D>();
        Ragdoll driver = Make("Driver", 0, car, typeof(Ragdoll)).GetComponent<Ragdoll>();
        driver.driver = true;
        driver.stickHead = Part("Head", driver).transform;
        // Each hand keeps a fixed joint, reached through GetComponent, and its hinge becomes the
        // arm joint the Ragdoll holds.
        driver.stickArmRight = Part("Hand_r2", driver, typeof(FixedJoint2D), typeof(HingeJoint2D)).GetComponent<HingeJoint2D>();
        driver.stickArmLeft = Part("Hand_l2", driver, typeof(FixedJoint2D), typeof(HingeJoint2D)).GetComponent<HingeJoint2D>();

        GameObject camera = Make("Main Camera", 0, null, typeof(Camera), typeof(Camera2DFollow));
        camera.tag = "MainCamera";
        camera.GetComponent<Camera2DFollow>().target = car.transform;
        // The bomb sits 3 units from the car at x 0 and 7 units from the NPC at x 10.
        bomb = Make("Bomb", 3, null, typeof(Rigidbody2D), typeof(Explosive));

        // Serialized fields, as loading the scene sets them; the prefabs are blank
        Set(vehicle, "centerOfMass", Make("CenterOfMass", 0, car).transform);
        Set(vehicle, "cabin", Make("Cabin", 0, car, typeof(EdgeCollider2D)).GetComponent<EdgeCollider2D>());
        // Blank objects serve as prefabs; their copies get (Clone) after the name, which is how
        // the tests find spawned effects.
        Set(vehicle, "crashEffects", new[] { new GameObject("Smoke"), new GameObject("Sparks") });
        Set(vehicle, "hitEffect", new GameObject("HitEffect"));
        Set(bomb.GetComponent<Explosive>(), "explosionPrefab", new GameObject("Explosion"));
    }

    static GameObject Make(string name, float x, GameObject parent, params Type[] components) {
        GameObject obj = new GameObject(name, components);
        (obj.transform.parent, obj.transform.localPosition) = (parent?.transform, new Vector3(x, 0, 0));
        return obj;
    }

    // A stickman part with one bone sprite
    static GameObject Part(string name, Ragdoll ragdoll, params Type[] joints) {
        GameObject part = Make(name, 0, ragdoll.gameObject, typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(SpriteRenderer), typeof(Body));
        foreach (Type joint in joints)
            part.AddComponent(joint);
        part.GetComponent<Body>().bones = new[] { Make(name + "Bone", 0, part, typeof(SpriteRenderer)) };
        return part;
    }

    /// <summary>
    /// Looks up a non-public instance field declared on the script's own type; a name that isn't
    /// found gives null, and SetValue then throws.
    /// </summary>
    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(script, value);

    /// <summary>
    /// The single contact sits at the object's position with relative velocity (0, speed), so "hit
    /// Ground 8" gives (0, 8).
    /// </summary>
    static Collision2D Hit(GameObject obj, float speed) =>
        new Collision2D { transform = obj.transform, contacts = new[] { new ContactPoint2D { point = obj.transform.position, relativeVelocity = new Vector2(0, speed) } } };

    // One host event: step N, hit OBJECT SPEED, enter OBJECT or bomb OBJECT
    public static void Run(string command) {
        string[] words = command.Split(' ');
        GameObject obj = words.Length > 1 ? GameObject.Find(words[1]) : null;
        if (words[0] == "step") Engine.Step(int.Parse(words[1]));
        // Parsed with the invariant culture, so 8.5 reads the same in any locale.
        if (words[0] == "hit") car.SendMessage("OnCollisionEnter2D", Hit(obj, float.Parse(words[2], CultureInfo.InvariantCulture)));
        if (words[0] == "enter") car.SendMessage("OnTriggerEnter2D", obj.GetComponent<Collider2D>());
        if (words[0] == "bomb") bomb.SendMessage("OnCollisionEnter2D", Hit(obj, 0));
    }

    public static void Main() {
        Build();
        Engine.Play();
        string line;
        while ((line = Console.ReadLine()) != null) {
            Run(line);
            WheelJoint2D wheel = car.GetComponent<WheelJoint2D>();
            Console.WriteLine(FormattableString.Invariant($"t={Time.time:0.00} motor={wheel.motor.motorSpeed:0.0} wheels={(wheel.enabled ? "on" : "off")} timeScale={Time.timeScale} camera={Camera.main.GetComponent<Camera2DFollow>().target.name} bomb={(bomb.activeSelf ? "on" : "off")}"));
        }
    }
}
