/*
 * Checks the pogo players of scene 0: keys, tilt, landing, collisions with walls, ceiling and each
 * other, and losing hearts. Tests start a game, use Teleport and ApplyExternalImpulse from
 * PogoJSPhysics to put a body into a chosen state, then step frames. Lowest samples a value after
 * every frame, and reading a negated value turns it into a maximum. KnockedOutPlayer1 knocks
 * player 1 out with a saw hit and waits until the tilt passes a threshold. Teleport is what ends
 * the knockout spin.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The pogo players of scene 0: controls, landing, bodies, bumps and respawn.</summary>
public class PogoPlayerTests
{
    [Fact]
    public void JumpKeyChargesAndJumpsLeanKeysTiltAndTheBodyRightsItself()
    {
        Play.StartGame();
        // The first 1.5 seconds let both players settle on their start platforms before restY is
        // read.
        Play.Run(1.5f);
        Transform player1 = GameObject.Find("Player 1").transform;
        Transform player2 = GameObject.Find("Player 2").transform;
        // The first stick is player 1's.
        Transform stick = GameObject.Find("Stick").transform;
        float restY = player1.position.y;

        Play.Keys.wKey.isPressed = true;
        Play.Run(0.2f);
        Assert.Equal("Player 1 squat", player1.GetComponent<SpriteRenderer>().sprite.name);
        // A held jump key squashes the stick below a y scale of 1.2.
        Assert.True(stick.localScale.y < 1.2f);
        Play.Keys.wKey.isPressed = false;
        Play.Run(0.2f);
        Assert.True(player1.position.y > restY + 2f);
        Assert.True(Play.Played("jump"));
        Assert.Equal("Player 1 normal", player1.GetComponent<SpriteRenderer>().sprite.name);
        // Player 1's key must leave player 2 at its resting height.
        Assert.InRange(player2.position.y, restY - 0.05f, restY + 0.05f);

        Play.Keys.rightArrowKey.isPressed = true;
        Play.Run(0.2f);
        // The right arrow belongs to player 2 and leans it clockwise, which is a negative tilt.
        Assert.True(Play.Tilt("Player 2") < -10f);
        Assert.True(player2.position.x > 4.2f);
        Play.Keys.rightArrowKey.isPressed = false;
        Play.Run(1.5f);
        // With no key held, 1.5 seconds bring the body back within 2 degrees of upright.
        Assert.InRange(Play.Tilt("Player 2"), -2f, 2f);
    }

    [Fact]
    public void StickPlantsOnTopsAndTheBodyIsStoppedByWallsAndCeiling()
    {
        Play.StartGame();
        Play.Run(1.5f);
        Transform player = GameObject.Find("Player 1").transform;
        float restY = player.position.y;
        Play.Run(1f);
        Assert.InRange(player.position.y, restY - 0.05f, restY + 0.05f);
        // While resting, the body must sit between 0.9 and 1.45 above -2.825.
        Assert.InRange(restY - (-2.825f), 0.9f, 1.45f);

        var pogo = player.GetComponent<PogoJSPhysics>();
        pogo.Teleport(new Vector2(-6.5f, 3f));
        pogo.ApplyExternalImpulse(new Vector2(-30f, 0f));
        // Even when thrown hard left, the body's centre must stay at least one radius inside the
        // wall face at x = -8.
        Assert.True(Lowest(0.3f, () => player.position.x) >= -8f + pogo.Radius - 0.01f);

        pogo.Teleport(new Vector2(-1.5f, 3f));
        pogo.ApplyExternalImpulse(new Vector2(0f, 40f));
        // Lowest of the negated y gives the highest y, which must stay a radius below the ceiling
        // at camera y + 5.5.
        Assert.True(-Lowest(0.3f, () => -player.position.y) <= Camera.main.transform.position.y + 5.5f - pogo.Radius + 0.01f);
    }

    [Fact]
    public void LandingTiltedTooFarBouncesBackUpright()
    {
        Play.StartGame();
        PogoJSPhysics pogo = KnockedOutPlayer1(-95f);
        pogo.Teleport(new Vector2(-4f, 1f));
        // Teleporting ends the knockout, and the body must bounce back instead of sinking below
        // -2.825.
        Assert.True(Lowest(0.7f, () => pogo.transform.position.y) > -2.825f);
        Assert.InRange(Play.Tilt("Player 1"), -35f, 35f);
    }

    [Fact]
    public void LyingOnTheBodyAHeldJumpRollsItUp()
    {
        // The scenario runs twice, first without and then with the jump key held, and compares the
        // highest point reached.
        float[] rise = new[] { false, true }.Select(holdJump =>
        {
            Play.StartGame();
            var block = new GameObject("Block");
            block.layer = LayerMask.NameToLayer("LevelGeometry");
            block.AddComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
            block.transform.position = new Vector3(0f, -2f, 0f);
            PogoJSPhysics pogo = KnockedOutPlayer1(-95f);
            // The knocked-out body is placed lying just above the block's top face at y -1.5.
            pogo.Teleport(new Vector2(0f, -0.8f));
            Play.Keys.wKey.isPressed = holdJump;
            return -Lowest(0.5f, () => -pogo.transform.position.y);
        }).ToArray();
        // Holding jump must lift the body more than one unit higher than lying still does.
        Assert.True(rise[1] > rise[0] + 1f);
    }

    [Fact]
    public void OverlappingPlayersArePushedApartWithBounceAndBumpSound()
    {
        Play.StartGame();
        var pogo1 = Play.Find<PogoJSPhysics>("Player 1");
        var pogo2 = Play.Find<PogoJSPhysics>("Player 2");
        // The bodies start 1.2 apart and are pushed toward each other at 6 units per second.
        pogo1.Teleport(new Vector2(-0.6f, 6f));
        pogo2.Teleport(new Vector2(0.6f, 6f));
        pogo1.ApplyExternalImpulse(new Vector2(6f, 0f));
        pogo2.ApplyExternalImpulse(new Vector2(-6f, 0f));
        Play.Run(0.15f);
        Assert.True(pogo1.transform.position.x < -0.3f);
        Assert.True(pogo2.transform.position.x > 0.3f);
        // After 0.15 seconds they must not have crossed over and must be at least 0.85 apart.
        Assert.True(Vector2.Distance(pogo1.transform.position, pogo2.transform.position) >= 0.85f);
        Assert.True(Play.Played("bump"));
    }

    [Fact]
    public void FallingOutOfTheViewCostsAHeartAndRespawnsAboveTheNearestFreePlatform()
    {
        Play.StartGame();
        Play.Run(0.5f);
        var pogo1 = Play.Find<PogoJSPhysics>("Player 1");
        GameObject nearest = NearestOneWayPlatform();
        // Player 2 takes the nearest platform, so the respawn has to pick a different one.
        Play.Find<PogoJSPhysics>("Player 2").Teleport(nearest.transform.position + new Vector3(0f, 2.5f, 0f));
        pogo1.Teleport(new Vector2(0f, -8f));
        Play.Run(0f);
        Assert.Equal(2, Play.Find<TestPlayerHealth2D>("Player 1").CurrentHealth);
        Assert.True(Play.Played("fall"));
        GameObject chosen = GameObject.FindGameObjectsWithTag("OneWayPlatform")
            .First(p => Vector2.Distance(p.transform.position + new Vector3(0f, 2.5f, 0f), pogo1.transform.position) < 0.3f);
        Assert.NotSame(nearest, chosen);

        // This drops health from 2 to 1, so the next fall costs the last heart.
        Play.Find<TestPlayerHealth2D>("Player 1").TakeDamage(1);
        pogo1.Teleport(new Vector2(0f, -8f));
        Play.Run(0f);
        Assert.Equal(0, Play.Find<TestPlayerHealth2D>("Player 1").CurrentHealth);
        // At zero health there is no respawn, and the body stays below the view.
        Assert.True(pogo1.transform.position.y < -7f);
    }

    [Fact]
    public void KnockedOutPlayerFallsThroughPlatformsAndSpinsUntilTeleported()
    {
        Play.StartGame();
        PogoJSPhysics pogo = KnockedOutPlayer1(-95f);
        Play.Run(0.1f);
        // One tenth of a second after the knockout, the body is more than a unit below -2.825,
        // having fallen through the start platform.
        Assert.True(pogo.transform.position.y < -2.825f - 1f);
        float tilt = Play.Tilt("Player 1");
        Play.Run(0.05f);
        // A change of over 30 degrees in 0.05 seconds shows the body is spinning.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(tilt, Play.Tilt("Player 1"))) > 30f);

        pogo.Teleport(new Vector2(-4f, 1f));
        tilt = Play.Tilt("Player 1");
        Play.Run(0.05f);
        // After the teleport, turning stays under 10 degrees per 0.05 seconds.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(tilt, Play.Tilt("Player 1"))) < 10f);
    }

    /// <summary>After half a second of play, knocks player 1 out with the first saw and lets it spin past the tilt.</summary>
    private static PogoJSPhysics KnockedOutPlayer1(float tilt)
    {
        Play.Run(0.5f);
        var pogo = Play.Find<PogoJSPhysics>("Player 1");
        // The saw hit must be accepted, since the tests rely on the knockout that follows it.
        Assert.True(Object.FindAnyObjectByType<SawHazard2D>().TryHitCustomPlayer(pogo));
        // One frame at a time until the tilt reaches the threshold, so -95 means past lying on its
        // side.
        while (Play.Tilt("Player 1") > tilt)
        {
            Play.Run(0f);
        }

        return pogo;
    }

    private static GameObject NearestOneWayPlatform()
    {
        float centerY = Camera.main.transform.position.y;
        // Platforms are ranked by vertical distance from the view centre alone. OrderBy is stable,
        // so ties keep the tag search order.
        return GameObject.FindGameObjectsWithTag("OneWayPlatform").OrderBy(p => Mathf.Abs(p.transform.position.y - centerY)).First();
    }

    /// <summary>The lowest value read after each frame of the given time.</summary>
    private static float Lowest(float seconds, System.Func<float> read)
    {
        float lowest = read();
        // Frames are counted at 60 per second, so 0.5 gives 30 frames after the first read.
        for (int frame = 0; frame < seconds * 60f; frame++)
        {
            Play.Run(0f);
            lowest = Mathf.Min(lowest, read());
        }

        return lowest;
    }
}
