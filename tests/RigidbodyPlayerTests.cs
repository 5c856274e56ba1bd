using UnityEngine;
using Xunit;

/// <summary>The rigidbody test player of scene 1, on its spring stick.</summary>
public class RigidbodyPlayerTests
{
    [Fact]
    public void RidesItsSpringStickJumpsOnReleaseTiltsToLeanKeysAndTurnsBackUpright()
    {
        Play.Load(1);
        GameObject.Find("Saw").SetActive(false);
        GameObject.Find("Wall Shooter").SetActive(false);
        Transform player = GameObject.Find("Test Player").transform;
        var body = player.GetComponent<Rigidbody2D>();
        Play.Run(1.5f);
        float floorTop = -3f + 0.175f;
        Assert.InRange(player.position.y - floorTop, 1.5f, 2.5f);
        Assert.InRange(Play.Tilt("Test Player"), -1f, 1f);

        Play.Keys.wKey.isPressed = true;
        Play.Run(0.3f);
        float chargedY = player.position.y;
        Play.Keys.wKey.isPressed = false;
        Play.Run(0.3f);
        Assert.True(player.position.y > chargedY + 3f);
        // A charge let go in the air is dropped, so a short tap after landing is a short jump.
        Play.Keys.wKey.isPressed = true;
        Play.Run(0.4f);
        Play.Keys.wKey.isPressed = false;
        Play.Run(2.5f);
        Assert.InRange(player.position.y - floorTop, 1.5f, 2.5f);
        Play.Keys.wKey.isPressed = true;
        Play.Run(0.1f);
        Play.Keys.wKey.isPressed = false;
        Play.Run(0.3f);
        Assert.True(player.position.y - floorTop < 8f);
        Play.Run(2f);

        Play.Keys.aKey.isPressed = true;
        Play.RunUntilSpinning(body);
        Play.Keys.aKey.isPressed = false;
        Assert.True(body.angularVelocity > 100f);

        Play.Load(1);
        GameObject.Find("Saw").SetActive(false);
        GameObject.Find("Wall Shooter").SetActive(false);
        Play.Run(1.5f);
        player = GameObject.Find("Test Player").transform;
        body = player.GetComponent<Rigidbody2D>();
        player.rotation = Quaternion.Euler(0f, 0f, 2f);
        Play.RunUntilSpinning(body);
        Assert.True(body.angularVelocity < 0f);
    }

    [Fact]
    public void TippedItLiesOnTheFloorAndDoesNotFallThrough()
    {
        Play.Load(1);
        GameObject.Find("Saw").SetActive(false);
        GameObject.Find("Wall Shooter").SetActive(false);
        Transform player = GameObject.Find("Test Player").transform;
        player.rotation = Quaternion.Euler(0f, 0f, 135f);
        player.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(3f, 0f);
        Play.Run(3f);
        // Upside down on a corner, the 0.8 box's centre is 0.28 below the pivot and the corner 0.57 below that.
        Assert.InRange(player.position.y - (-3f + 0.175f), 0.84f, 0.86f);
        Assert.InRange(Play.Tilt("Test Player"), 130f, 140f);
        // Thrown sideways at 3, friction stops it within a unit instead of sliding it off the floor.
        Assert.InRange(player.position.x, 0.5f, 1.5f);
    }
}
