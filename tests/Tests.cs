/*
 * xUnit tests that rebuild the demo scene with Program.Build, wake it with Engine.Play and drive
 * it with the host's own commands. They then check the car, the camera, time, sound and the
 * spawned effects. Parallel runs are disabled because the scene, the engine's object and coroutine
 * lists, Time and the managers' Instance fields are static and shared.
 */
using Game;
using UnityEngine;
using Xunit;
using static UnityEngine.GameObject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests {
    /// <summary>
    /// Find skips inactive objects, so Get throws on a name that is missing or switched off.
    /// </summary>
    static T Get<T>(string name) => Find(name).GetComponent<T>();
    static WheelJoint2D Wheel => Get<WheelJoint2D>("Car");
    static string CameraTarget => Camera.main.GetComponent<Camera2DFollow>().target.name;

    static void Play(params string[] commands) {
        Program.Build();
        Engine.Play();
        Run(commands);
    }

    static void Run(params string[] commands) {
        foreach (string command in commands)
            Program.Run(command);
    }

    [Fact]
    public void WakingPinsTheDriverAndStartsTheCar() {
        // The scene is built but not yet woken, so the changes below are made before Awake and
        // Start, and the asserts show what waking resets.
        Program.Build();
        AudioSource music = Get<AudioSource>("Music"), sound = Get<AudioSource>("Sound");
        music.mute = true;
        sound.Play();
        sound.pitch = 2;
        Collider2D head = Get<Collider2D>("Head"), car = Get<Collider2D>("Car");
        Physics2D.IgnoreCollision(head, car);
        Get<PlayerData>("Managers").sound = false;
        Engine.Play();

        Ragdoll driver = Get<Ragdoll>("Driver");
        foreach (Joint2D joint in new Joint2D[] { Get<FixedJoint2D>("Hand_r2"), Get<FixedJoint2D>("Hand_l2"), driver.stickArmRight, driver.stickArmLeft })
            Assert.Same(car.attachedRigidbody, joint.connectedBody);
        foreach (WheelJoint2D w in car.GetComponents<WheelJoint2D>())
            Assert.Equal((7f, 0.3f, 90f, 50f), (w.suspension.frequency, w.suspension.dampingRatio, w.suspension.angle, w.motor.maxMotorTorque));
        // Layer 1 is StickmanCarBounds: Default is 0, and Build appends StickmanCarBounds and then
        // StickmanDismounted.
        Assert.Equal(1, Find("Cabin").layer);
        Assert.True(music.isPlaying && !music.mute && !sound.isPlaying && !Physics2D.GetIgnoreCollision(car, head));
        Assert.Equal((1f, 0f), (sound.pitch, AudioListener.volume));
    }

    [Fact]
    public void AcceleratingRampsTheMotorToFullSpeed() {
        Play("step 300");
        // Read after 300 steps, which is 6 s at 0.02 s a step; matching it again after 100 more
        // steps shows the ramp has levelled off.
        float speed = Wheel.motor.motorSpeed;
        Run("step 100");
        Assert.InRange(speed, -760, -750);
        Assert.All(Get<DemoVehicle>("Car").GetComponents<WheelJoint2D>(), w => Assert.Equal(speed, w.motor.motorSpeed));
    }

    [Fact]
    public void EnteringTheFinishBrakesToAStop() {
        Play("step 300", "enter Finish", "step 300");
        Assert.Equal(0, Wheel.motor.motorSpeed);
        // Play rebuilds the scene; braking from the low speed reached after only 5 steps must also
        // end at exactly 0.
        Play("step 5", "enter Finish", "step 3000");
        Assert.Equal(0, Wheel.motor.motorSpeed);
    }

    [Fact]
    public void LandingShowsTheHitAndSlowsHardOnes() {
        Play("hit Ground 5");
        GameObject effect = Find("HitEffect(Clone)");
        // A hard hit right after the soft one neither slows time nor moves the camera.
        Run("hit Ground 8");
        Assert.True(Time.timeScale == 1 && CameraTarget == "Car" && Find("MovingHand"));
        Run("step 115");
        Assert.True(effect.activeSelf);
        // The same hard hit 120 steps in, at 2.4 s of game time, finds the same effect object,
        // hides the hand, turns the camera to the ground and slows time.
        Run("step 5", "hit Ground 8");
        Assert.Same(effect, Find("HitEffect(Clone)"));
        Assert.Null(Find("MovingHand"));
        Assert.Equal(("Ground", 0.25f, 0.005f), (CameraTarget, Time.timeScale, Time.fixedDeltaTime));
        // At 0.005 s a step, slow motion still holds 0.775 s after the hit and has ended within 10
        // more steps.
        Run("step 155");
        Assert.Equal(0.25f, Time.timeScale);
        Run("step 10");
        Assert.Equal((1f, 0.017f), (Time.timeScale, Time.fixedDeltaTime));
        Camera.main.GetComponent<Camera2DFollow>().target = Find("Car").transform;
        Run("hit Ground 8");
        Assert.Equal(("Ground", 0.25f), (CameraTarget, Time.timeScale));
    }

    [Fact]
    public void HittingAnNpcIgnoresGroundHitsBriefly() {
        // After the NPC is hit, the next ground hit leaves no effect and no slow motion; 12 steps
        // later, at 0.24 s, it counts again.
        Play("hit NPC 8", "hit Ground 8");
        Assert.True(Time.timeScale == 1 && !Find("HitEffect(Clone)"));
        Run("step 12", "hit Ground 8");
        Assert.Equal(0.25f, Time.timeScale);
    }

    [Fact]
    public void CrashReleasesAndDismountsTheStickman() {
        Play();
        // Slow motion is off, so the time scale and the 0.02 s steps stay fixed through the crash.
        Get<PlayerData>("Managers").slowMo = false;
        Find("Car").transform.position = new Vector3(2, 1, 0);
        Get<DemoVehicle>("Car").Crash(false);
        Ragdoll driver = Get<Ragdoll>("Driver");
        Assert.False(Wheel.enabled || Get<Collider2D>("Cabin").enabled || driver.stickArmLeft.enabled || driver.stickArmRight.enabled);
        Assert.True(Get<HingeJoint2D>("WheelBack").enabled && Time.timeScale == 1);
        Assert.Equal(("Head", new Vector3(2, 1, 0)), (CameraTarget, Find("Smoke(Clone)").transform.position));
        Body head = Get<Body>("Head");
        Rigidbody2D body = head.GetComponent<Rigidbody2D>();
        // Layer 2 is StickmanDismounted, the third entry after Default and StickmanCarBounds.
        Assert.Equal((0.2f, 1f, 3, 4, 2), (body.drag, body.angularDrag, head.GetComponent<SpriteRenderer>().sortingOrder, head.bones[0].GetComponent<SpriteRenderer>().sortingOrder, head.gameObject.layer));
        Assert.True(Physics2D.GetIgnoreCollision(head.GetComponent<Collider2D>(), Get<Collider2D>("Car")));
        // The sparks are still out after 460 steps (9.2 s) and gone after 480 (9.6 s).
        Run("step 460");
        Assert.NotNull(Find("Sparks(Clone)"));
        Run("step 20");
        Assert.Null(Find("Sparks(Clone)"));
    }

    [Fact]
    public void ExplosionForceFallsOffLinearly() {
        Program.Build();
        Rigidbody2D body = Get<Rigidbody2D>("NPC");
        // The NPC at x 10 is 2.5 from the centre at 7.5, half the radius of 5, and takes 500 of
        // the 1000.
        Explosive.AddExplosionForce(body, 1000, new Vector3(7.5f, 0, 0), 5);
        // At the radius, beyond it and at the centre: no push
        foreach (float x in new[] { 5f, 3f, 10f })
            Explosive.AddExplosionForce(body, 1000, new Vector3(x, 0, 0), 5);
        Assert.Equal(500, body.totalForce.x);
    }

    [Fact]
    public void BombGoesOffOnAnyTouchButTheGround() {
        Program.Build();
        GameObject truck = new GameObject("Truck", typeof(Rigidbody2D), typeof(WheelJoint2D), typeof(Vehicle)), bomb = Find("Bomb");
        Engine.Play();
        LevelManager level = Get<LevelManager>("Managers");
        Run("bomb Ground");
        level.gameOver = true;
        Run("bomb Car");
        (level.gameOver, level.completed) = (false, true);
        Run("bomb Car");
        Assert.True(bomb.activeSelf && Wheel.enabled);

        (level.completed, level.slowMo) = (false, true);
        Get<Rigidbody2D>("Car").mass = 2;
        Run("bomb Car");
        Assert.Equal(-800, Get<Rigidbody2D>("Car").totalForce.x, 3);
        // The NPC, 7 units from the bomb, gets no push, while the car at 3 units is pushed toward
        // negative x.
        Assert.Equal(0, Get<Rigidbody2D>("NPC").totalForce.x);
        Assert.False(bomb.activeSelf || Wheel.enabled || Get<HingeJoint2D>("WheelBack").enabled || truck.GetComponent<WheelJoint2D>().enabled || !Find("Explosion(Clone)"));
        Assert.Equal((0.5f, true, 0.25f), (Get<AudioSource>("Sound").pitch, Get<AudioSource>("Sound").isPlaying, Time.timeScale));

        // Without a LevelManager
        Program.Build();
        // Destroy acts at once here, so the new LevelManager never wakes. Any Instance left from
        // an earlier scene was killed by Load and tests false.
        Object.Destroy(Get<LevelManager>("Managers"));
        Engine.Play();
        AudioSource sound = Get<AudioSource>("Sound");
        sound.pitch = 2;
        Run("bomb Car");
        Assert.False(Wheel.enabled || Find("Bomb"));
        Assert.Equal((1f, true), (sound.pitch, sound.isPlaying));
    }
}
