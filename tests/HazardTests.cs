/*
 * Builds hazard situations in scene 1 or in a started game, often switching off the other hazards
 * so that only one acts. It then steps time with Play.Run and checks health, velocities,
 * positions, sprite names, played sounds and projectile counts. Play.Run(0f) serves as a single
 * frame step. Hits are also forced directly through TryHitCustomPlayer, which returns whether the
 * hit landed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Saws, wall shooters and their push projectiles.</summary>
public class HazardTests
{
    [Fact]
    public void SawKnocksOutAPogoPlayerWithSoundAndCollisionSprite()
    {
        Play.StartGame();
        Play.Run(0.5f);
        SawHazard2D saw = Play.All<SawHazard2D>().First();
        var pogo = Play.Find<PogoJSPhysics>("Player 1");
        pogo.Teleport(saw.transform.position);
        // Within 0.1 s of touching the saw, the saw plays its sound and swaps its sprite, and the
        // player is knocked more than 0.3 below it.
        Play.Run(0.1f);
        Assert.True(Play.Played("saw hit"));
        Assert.Equal("saw hit", saw.GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(pogo.transform.position.y < saw.transform.position.y - 0.3f);
    }

    [Fact]
    public void SawHitsTheSamePogoPlayerAgainOnlyAfterItsCooldownAndOnlyOnTheTargetLayer()
    {
        Play.StartGame();
        Play.Run(0.5f);
        SawHazard2D saw = Play.All<SawHazard2D>().First();
        var pogo = Play.Find<PogoJSPhysics>("Player 1");
        Assert.True(saw.TryHitCustomPlayer(pogo));
        Play.Run(0.4f);
        Assert.False(saw.TryHitCustomPlayer(pogo));
        Play.Run(0.15f);
        // A hit refused at 0.4 s and accepted at 0.55 s places the per-player cooldown between
        // those two times.
        Assert.True(saw.TryHitCustomPlayer(pogo));

        var other = Play.Find<PogoJSPhysics>("Player 2");
        other.gameObject.layer = 0;
        // Layer 0 is outside the saw's target layers, so the hit is refused.
        Assert.False(saw.TryHitCustomPlayer(other));

        // A saw without a SpriteRenderer lands its hit all the same.
        var bare = new GameObject("Bare Saw").AddComponent<SawHazard2D>();
        bare.transform.position = new Vector3(100f, 100f, 0f);
        // One frame step lets the new saw set itself up before it is asked to hit.
        Play.Run(0f);
        Assert.True(bare.TryHitCustomPlayer(pogo));
    }

    [Fact]
    public void SawBouncesAndDamagesARigidbodyOncePerCooldown()
    {
        Play.Load(1);
        GameObject.Find("Wall Shooter").SetActive(false);
        GameObject player = GameObject.Find("Test Player");
        var body = player.GetComponent<Rigidbody2D>();
        var health = player.GetComponent<TestPlayerHealth2D>();
        // At (3, 0.3) the body touches the saw: within 0.05 s health drops from 3 to 2 and the
        // body is flung up at more than 5.
        player.transform.position = new Vector3(3f, 0.3f, 0f);
        Play.Run(0.05f);
        Assert.Equal(2, health.CurrentHealth);
        Assert.True(body.linearVelocity.y > 5f);
        Assert.Equal("heart empty", Play.Find<Image>("Test Player Heart 3").sprite.name);
        Assert.True(Play.Played("saw hit"));
        Assert.Equal("saw hit", Play.Find<SpriteRenderer>("Saw").sprite.name);

        // Held in contact, the body is hit again only once the cooldown is over.
        body.bodyType = RigidbodyType2D.Kinematic;
        for (int frame = 0; frame < 24; frame++)
        {
            player.transform.position = new Vector3(3f, 0.3f, 0f);
            body.linearVelocity = Vector2.zero;
            Play.Run(0f);
        }

        Assert.Equal(2, health.CurrentHealth);
        Play.Run(0.15f);
        Assert.Equal(1, health.CurrentHealth);
    }

    [Fact]
    public void WallShooterFiresFromItsFaceEveryIntervalNoneWhilePausedAndShotsExpire()
    {
        Play.Load(1);
        GameObject.Find("Saw").SetActive(false);
        GameObject.Find("Test Player").SetActive(false);
        Play.Run(0f);
        // One shot appears on the first frame. By 2.5 s there are three, and a second later there
        // are still three, so old shots expire as new ones fire.
        Assert.Equal(new Vector3(-3.5f + 0.65f, -1f + 0.5f, 0f), Play.All<PushProjectile2D>().Single().transform.position);
        Play.Run(2.5f);
        Assert.Equal(3, Play.All<PushProjectile2D>().Length);
        Play.Run(1f);
        Assert.Equal(3, Play.All<PushProjectile2D>().Length);

        // With timeScale at 0, neither firing nor expiry happens, so the count holds at three.
        Time.timeScale = 0f;
        Play.Run(2f);
        Assert.Equal(3, Play.All<PushProjectile2D>().Length);
    }

    [Fact]
    public void ProjectileArcsThroughLevelGeometry()
    {
        Play.Load(1);
        GameObject.Find("Saw").SetActive(false);
        GameObject.Find("Test Player").SetActive(false);
        Play.Run(0f);
        PushProjectile2D shot = Play.All<PushProjectile2D>().Single();
        Play.Run(1.2f);
        // After 1.2 s the shot has fallen below -3.5 and still moves right, so the level geometry
        // did not stop it.
        Assert.True(shot.transform.position.y < -3.5f);
        Assert.True(shot.GetComponent<Rigidbody2D>().linearVelocity.x > 0f);
    }

    [Fact]
    public void ProjectilePushesAPogoPlayerAlongItsDirectionOnceAndVanishes()
    {
        Play.StartGame();
        Play.Run(1f);
        LevelGenerator generator = Object.FindAnyObjectByType<LevelGenerator>();
        Transform player = GameObject.Find("Player 1").transform;
        Vector3 start = player.position;
        // A shooter is placed 2.5 left and 0.5 below player 1, parented under the generator, and
        // aimed right; the shot nearest the player's start is the one it fired.
        GameObject shooter = Object.Instantiate(generator.wallShooterPrefab, start + new Vector3(-2.5f, -0.5f, 0f), Quaternion.identity, generator.transform);
        shooter.GetComponent<WallShooter2D>().SetShootDirection(Vector2.right);
        Play.Run(0f);
        PushProjectile2D shot = Play.All<PushProjectile2D>().OrderBy(p => Vector2.Distance(p.transform.position, start)).First();
        Play.Run(0.3f);
        // The overloaded == is needed here: a destroyed shot equals null only through it, while
        // Assert.Null would see the live reference.
        Assert.True(shot == null);
        Assert.True(player.position.x > start.x + 0.5f);
    }

    [Fact]
    public void ProjectileHitsAPogoPlayerOnlyOnce()
    {
        Play.StartGame();
        Play.Run(0.5f);
        var pogo = Play.Find<PogoJSPhysics>("Player 1");
        PushProjectile2D shot = Play.All<PushProjectile2D>().First();
        Assert.True(shot.TryHitCustomPlayer(pogo));
        Assert.False(shot.TryHitCustomPlayer(pogo));
    }

    [Fact]
    public void ProjectilePushesARigidbodyAndBouncesOffIt()
    {
        Play.Load(1);
        GameObject.Find("Saw").SetActive(false);
        var body = Play.Find<Rigidbody2D>("Test Player");
        // Steps at most 180 frames, stopping early once the body's x velocity reaches 4.
        for (int frame = 0; frame < 180 && body.linearVelocity.x < 4f; frame++)
        {
            Play.Run(0f);
        }

        Assert.InRange(body.linearVelocity.x, 4f, 8.5f);
        PushProjectile2D shot = Play.All<PushProjectile2D>().OrderBy(p => Vector2.Distance(p.transform.position, body.transform.position)).First();
        Assert.True(shot.GetComponent<Rigidbody2D>().linearVelocity.x < 0f);
    }
}
