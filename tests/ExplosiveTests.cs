using Game;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ExplosiveTests {
    [Fact]
    public void ExplosionForceFallsOffLinearly() {
        Engine.Load();
        Rigidbody2D body = new GameObject("Body", typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
        Explosive.AddExplosionForce(body, 1000, new Vector3(-2.5f, 0, 0), 5);
        Assert.Equal(500, body.totalForce.x, 3);
        // At the radius, beyond it and at the centre: no push
        foreach (float x in new[] { -5f, -7f, 0f })
            Explosive.AddExplosionForce(body, 1000, new Vector3(x, 0, 0), 5);
        Assert.Equal(500, body.totalForce.x, 3);
        Assert.Equal(0, body.totalForce.y);
    }
}
