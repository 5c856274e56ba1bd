/*
 * Builds an endless vertical level ahead of the main camera, parenting every spawned object under
 * this generator. Start computes five evenly spaced x slots across levelWidth and spawns the first
 * row at y 0. When the camera comes within 20 units of the last row, Update moves lastSpawnY up by
 * distanceBetweenRows. It may then place a hazard level halfway between the old and new rows, and
 * then spawns the new row. Each row has one to three platforms, and its count always differs from
 * the previous row's; each hazard level is either a wall shooter or a set of saws against the side
 * walls.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    [Header("Prefabs of platforms")]
    public GameObject crumblingPrefab;
    public GameObject oneWayPrefab;

    [Header("Prefabs of hazards")]
    public GameObject sawPrefab;
    public GameObject wallShooterPrefab;

    [Header("Generator parameters")]
    public float distanceBetweenRows = 15f;
    public float levelWidth = 16f;
    [Header("Wall references")]
    public GameObject leftWall; public GameObject rightWall;

    [Header("Hazard parameters")]
    [Range(0f, 1f)] public float hazardLevelChance = 0.65f;
    [Range(0f, 1f)] public float shooterChance = 0.45f;
    public int minSawsPerHazardLevel = 1;
    public int maxSawsPerHazardLevel = 2;
    public float hazardWallInset = 0.35f;
    public float hazardVerticalJitter = 0.6f;

    /// <summary>
    /// Starts at 0, which is never a valid count, so the first row may have any count.
    /// </summary>
    private int lastRowCount;
    private float lastSpawnY;
    private Transform cameraTransform;
    private float[] xSlots;

    void Start()
    {
        cameraTransform = Camera.main.transform;

        xSlots = new float[5];
        // With levelWidth 16 the step is 4 and the slots are -8, -4, 0, 4, 8, so the outer slots
        // sit on the level edges.
        float slotStep = levelWidth / 4f;

        for (int i = 0; i < 5; i++)
        {
            xSlots[i] = -levelWidth / 2f + (slotStep * i);
        }

        SpawnRow(0f);
    }

    void OnValidate()
    {
        distanceBetweenRows = Mathf.Max(0.1f, distanceBetweenRows);
        levelWidth = Mathf.Max(0.1f, levelWidth);
        minSawsPerHazardLevel = Mathf.Max(1, minSawsPerHazardLevel);
        maxSawsPerHazardLevel = Mathf.Max(minSawsPerHazardLevel, maxSawsPerHazardLevel);
        hazardWallInset = Mathf.Max(0f, hazardWallInset);
        hazardVerticalJitter = Mathf.Max(0f, hazardVerticalJitter);
    }

    void Update()
    {
        // Spawns at most one row per frame, so a large camera jump is caught up over several
        // frames.
        if (cameraTransform.position.y + 20f > lastSpawnY) 
        { 
            float previousSpawnY = lastSpawnY; 
            lastSpawnY += distanceBetweenRows; 

            // Example: rows at 15 and 30 put the hazard level at 22.5.
            SpawnHazardLevel((previousSpawnY + lastSpawnY) * 0.5f);
            SpawnRow(lastSpawnY);
        }
    }

    private void SpawnRow(float yPos)
    {
        // Generating number of platforms
        int newCount = Random.Range(1, 4);
        // Rerolls until the count differs from the last row; the integer Range upper bound is
        // exclusive, so counts are 1 to 3.
        do
        {
            newCount = Random.Range(1, 4);
        }
        while (newCount == lastRowCount);
        
        lastRowCount = newCount;

        // Choosing slots
        List<int> chosenSlots = new List<int>();

        if (newCount == 1)
        {
            chosenSlots.Add(Random.Range(0, 5));
        }
        else if (newCount == 2)
        {
            // A start of 0 to 2 plus 2 gives the pairs (0,2), (1,3) or (2,4): one empty slot
            // between them, and both stay inside slots 0 to 4.
            int startSlot = Random.Range(0, 3);
            chosenSlots.Add(startSlot);
            chosenSlots.Add(startSlot + 2);
        }
        else if (newCount == 3)
        {
            chosenSlots.Add(0); chosenSlots.Add(2); chosenSlots.Add(4);
        }

        // Instancing
        for (int i = 0; i < chosenSlots.Count; i++)
        {
            Vector3 pos = new Vector3(xSlots[chosenSlots[i]], yPos, 0f);
            GameObject platformToSpawn;

            // The first platform is always one-way, so every row has at least one platform that
            // will not crumble.
            if (i == 0)
            {
                platformToSpawn = oneWayPrefab;
            }
            else
            {
                platformToSpawn = Random.value > 0.5f ? crumblingPrefab : oneWayPrefab;
            }

            Instantiate(platformToSpawn, pos, Quaternion.identity, transform);
        }
    }

    private void SpawnHazardLevel(float centerY)
    {
        if (sawPrefab == null && wallShooterPrefab == null)
        {
            return;
        }

        // A hazard level is skipped when the roll is above the chance, so 0.65 gives hazards about
        // 65% of the time.
        if (Random.value > hazardLevelChance)
        {
            return;
        }

        bool hasShooter = wallShooterPrefab != null;
        bool hasSaws = sawPrefab != null;

        // If the shooter prefab is missing, saws are used; sawPrefab is then non-null, because the
        // case where both are null returned earlier.
        if (hasShooter && (!hasSaws || Random.value < shooterChance))
        {
            SpawnWallShooter(centerY);
        }
        else
        {
            SpawnSaws(centerY);
        }
    }

    private void SpawnWallShooter(float centerY)
    {
        bool spawnLeftWall = Random.value < 0.5f;
        float x = GetWallHazardX(spawnLeftWall);
        GameObject shooter = Instantiate(wallShooterPrefab, new Vector3(x, centerY, 0f), Quaternion.identity, transform);

        Vector3 scale = shooter.transform.localScale;
        // Mirrors the shooter to face inward: positive x scale on the left wall, negative on the
        // right.
        scale.x = Mathf.Abs(scale.x) * (spawnLeftWall ? 1f : -1f);
        shooter.transform.localScale = scale;

        if (shooter.TryGetComponent(out WallShooter2D wallShooter))
        {
            wallShooter.SetShootDirection(spawnLeftWall ? Vector2.right : Vector2.left);
        }
    }

    private void SpawnSaws(float centerY)
    {
        // Adds 1 because the integer Range maximum is exclusive, so settings of 1 and 2 yield 1 or
        // 2 saws.
        int sawCount = Random.Range(minSawsPerHazardLevel, maxSawsPerHazardLevel + 1);

        for (int i = 0; i < sawCount; i++)
        {
            // Several saws alternate sides, starting on the left, and spread evenly across the
            // jitter range. For example, 3 saws with jitter 0.6 go left at -0.6, right at 0 and
            // left at +0.6.
            bool onLeftWall = sawCount == 1 ? Random.value < 0.5f : i % 2 == 0;
            float yOffset = sawCount == 1
                ? 0f
                : Mathf.Lerp(-hazardVerticalJitter, hazardVerticalJitter, (float)i / (sawCount - 1));
            Vector3 spawnPosition = new Vector3(GetWallHazardX(onLeftWall), centerY + yOffset, 0f);

            Instantiate(sawPrefab, spawnPosition, Quaternion.identity, transform);
        }
    }

    private float GetWallHazardX(bool onLeftWall)
    {
        GameObject wall = onLeftWall ? leftWall : rightWall;
        if (wall != null && wall.TryGetComponent(out Collider2D wallCollider))
        {
            Bounds bounds = wallCollider.bounds;
            // Places the hazard past the wall's inner face by the inset: the right edge of the
            // left wall, or the left edge of the right wall.
            return onLeftWall ? bounds.max.x + hazardWallInset : bounds.min.x - hazardWallInset;
        }

        if (wall != null)
        {
            // A wall without a Collider2D uses its centre x, with no inset.
            return wall.transform.position.x;
        }

        // With no wall, the x comes from levelWidth: 16 with inset 0.35 gives -7.65 or 7.65.
        float halfWidth = levelWidth * 0.5f;
        return onLeftWall ? -halfWidth + hazardWallInset : halfWidth - hazardWallInset;
    }
}
