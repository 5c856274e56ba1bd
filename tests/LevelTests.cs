/*
 * Checks that the level scrolls upward and is built as a lattice of platform rows and wall
 * hazards, by driving the game through the Play helper and reading scene objects. Each test starts
 * a game or loads a scene, advances time with Play.Run, then asserts on positions, components,
 * colors and velocities. Where a test filters objects by distance or height, that window keeps the
 * assertion to the objects it means.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Camera scroll, level generation and the two kinds of platform.</summary>
public class LevelTests
{
    /// <summary>
    /// The sprite color a crumbling platform takes once something has landed on it.
    /// </summary>
    private static readonly Color Grey = new Color(0.55f, 0.55f, 0.55f, 1f);

    [Fact]
    public void CameraAndWallsRiseAtScrollSpeedWithTheCeilingJustAboveTheView()
    {
        Play.StartGame();
        Transform camera = Camera.main.transform;
        Transform leftWall = GameObject.Find("Left Wall").transform;
        float cameraY = camera.position.y;
        float wallY = leftWall.position.y;
        Play.Run(2f);
        // Two seconds of play give about one unit of rise, so the scroll runs at roughly half a
        // unit per second.
        Assert.InRange(camera.position.y - cameraY, 0.95f, 1.05f);
        Assert.Equal(camera.position.y - cameraY, leftWall.position.y - wallY, 3);
        Assert.Equal(camera.position.y - cameraY, GameObject.Find("Right Wall").transform.position.y - wallY, 3);
        float ceilingBottom = GameObject.Find("Ceiling").GetComponent<BoxCollider2D>().bounds.min.y;
        // The ceiling collider's lower edge must sit 5.5 above the camera centre, so it moves with
        // the view.
        Assert.Equal(camera.position.y + 5f + 0.5f, ceilingBottom, 3);
    }

    [Fact]
    public void RowsChangeTheirCountStartOneWayAndHazardsStandOnTheWallsInnerFaces()
    {
        Play.StartGame();
        Play.Run(20f);
        Transform generator = Object.FindAnyObjectByType<LevelGenerator>().transform;
        // Only platforms parented to the generator count, which leaves out start platforms placed
        // in the scene itself.
        List<Component> platforms = Play.All<OneWayPlatform2D>().Cast<Component>().Concat(Play.All<CrumblingPlatform2D>())
            .Where(p => p.transform.parent == generator).OrderBy(p => p.GetInstanceID()).ToList();
        // Grouping on exact y relies on rows being placed at exact multiples of four.
        var rows = platforms.GroupBy(p => p.transform.position.y).ToList();
        Assert.True(rows.Count > 6);
        for (int i = 0; i < rows.Count; i++)
        {
            // Rows are expected at y 0, 4, 8 and so on with no gaps.
            Assert.Equal(4f * i, rows[i].Key);
            Assert.InRange(rows[i].Count(), 1, 3);
            // The first platform in each row, in instance-ID order, must be one-way.
            Assert.IsType<OneWayPlatform2D>(rows[i].First());
            // Neighbouring rows may never have the same platform count, so a row of 2 must be
            // followed by 1 or 3.
            Assert.True(i == 0 || rows[i].Count() != rows[i - 1].Count());
        }

        SawHazard2D[] saws = Play.All<SawHazard2D>();
        WallShooter2D[] shooters = Play.All<WallShooter2D>();
        Assert.NotEmpty(saws);
        Assert.Contains(shooters, s => s.transform.position.x > 0f);
        foreach (Component hazard in saws.Cast<Component>().Concat(shooters))
        {
            Vector3 at = hazard.transform.position;
            // Hazards sit at |x| = 7.65 on both sides.
            Assert.Equal(8f - 0.35f, Mathf.Abs(at.x), 3);
            // Hazards must lie within 0.61 of halfway between rows: at y = 6.3, Repeat gives 2.3,
            // so the offset is 0.3 and passes.
            Assert.InRange(Mathf.Abs(Mathf.Repeat(at.y, 4f) - 2f), 0f, 0.61f);
        }

        foreach (WallShooter2D shooter in shooters)
        {
            // A right-wall shooter at x = 7.65 must have x scale -1, which mirrors it to face into
            // the level.
            Assert.Equal(-Mathf.Sign(shooter.transform.position.x), shooter.transform.localScale.x);
        }

        // Over one fire interval each shooter's fresh shots, near its face, fly inward.
        var fired = new HashSet<WallShooter2D>();
        // Each Run(0f) is taken as one frame, the same step Lowest uses to count 60 frames per
        // second.
        for (int frame = 0; frame < 60; frame++)
        {
            Play.Run(0f);
            foreach (WallShooter2D shooter in shooters)
            {
                Vector3 at = shooter.transform.position;
                // The 2-unit vertical and 3-unit horizontal window keeps only shots close to this
                // shooter's face.
                foreach (PushProjectile2D shot in Play.All<PushProjectile2D>().Where(p => Mathf.Abs(p.transform.position.y - at.y) < 2f
                    && Mathf.Abs(p.transform.position.x - at.x) < 3f))
                {
                    Assert.Equal(-Mathf.Sign(at.x), Mathf.Sign(shot.GetComponent<Rigidbody2D>().linearVelocity.x));
                    fired.Add(shooter);
                }
            }
        }

        // Every shooter must have been seen firing at least once.
        Assert.Equal(shooters.Length, fired.Count);
    }

    [Fact]
    public void OneWayPlatformSetsUpItsColliderAndEffectorOnStart()
    {
        Play.Load(0);
        Play.Run(0f);
        GameObject platform = GameObject.Find("Player 1 Start Platform");
        var collider = platform.GetComponent<BoxCollider2D>();
        // The collider is resized on start to 3 by 0.35 whatever the scene stored.
        Assert.Equal(new Vector2(3f, 0.35f), collider.size);
        Assert.True(collider.usedByEffector);
        Assert.Equal(LayerMask.NameToLayer("LevelGeometry"), platform.layer);
    }

    [Fact]
    public void CrumblingPlatformGreysShakesAndGoesReleasingThePlayerOnIt()
    {
        Play.StartGame(7);
        // The crumbling platform on the bottom row is chosen.
        CrumblingPlatform2D crumbling = Play.All<CrumblingPlatform2D>().First(c => c.transform.position.y == 0f);
        Vector3 home = crumbling.transform.position;
        var pogo = Play.Find<PogoJSPhysics>("Player 1");
        pogo.Teleport(new Vector2(home.x, home.y + 2.5f));
        Play.Run(0.3f);
        Assert.Equal(Grey, crumbling.GetComponent<SpriteRenderer>().color);
        // Shaking moves the platform off its home position.
        Assert.NotEqual(home, crumbling.transform.position);
        float standingY = pogo.transform.position.y;
        Assert.True(standingY > home.y);

        Play.Run(0.6f);
        // Unity's overloaded equality makes a destroyed component compare equal to null.
        Assert.True(crumbling == null);
        Play.Run(0.3f);
        Assert.True(pogo.transform.position.y < standingY - 1f);
    }

    [Fact]
    public void CrumblingPlatformCrumblesUnderABodyFromAboveOnly()
    {
        // The body starts either just below the platform (-2.2) or just above it (-1.45).
        foreach (float y in new[] { -2.2f, -1.45f })
        {
            Play.Load(1);
            GameObject.Find("Saw").SetActive(false);
            GameObject.Find("Wall Shooter").SetActive(false);
            // Without its controller the body falls as a plain rigidbody onto, or away from, the platform.
            Play.Find<TestPlayerController2D>("Test Player").enabled = false;
            GameObject.Find("Test Player").transform.position = new Vector3(5f, y, 0f);
            Play.Run(0.1f);
            Color color = Play.Find<SpriteRenderer>("Crumbling Platform").color;
            // Only the start above the platform (y > -1.5) may turn it grey, so the assertion
            // checks both directions.
            Assert.Equal(y > -1.5f, color.Equals(Grey));
        }
    }
}
