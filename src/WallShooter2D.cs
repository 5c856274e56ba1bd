/*
 * Wall block that fires push projectiles along a direction at a fixed interval. Configure runs
 * from Reset, Start and OnValidate; it moves the object to the LevelGeometry layer, keeps its box
 * collider solid and fills an empty target mask with the Player layer. When Time.time reaches
 * nextFireTime, Update builds a projectile from the prefab or from bare components and initializes
 * it. It also starts a coroutine that destroys the projectile after its lifetime.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider2D))]
public sealed class WallShooter2D : MonoBehaviour
{
    private const string LevelGeometryLayer = "LevelGeometry";
    private const string PlayerLayer = "Player";

    [Header("Audio")]
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip hitSoundClip;

    [Range(0f, 1f)]
    [SerializeField]
    private float hitSoundVolume = 0.8f;

    [SerializeField]
    private Vector2 shootDirection = Vector2.right;

    [SerializeField]
    private float fireInterval = 1f;

    [SerializeField]
    private float projectileSpeed = 6f;

    [SerializeField]
    private float projectileLifetime = 3f;

    [SerializeField]
    private float pushImpulse = 8f;

    [SerializeField]
    private float spawnOffset = 0.65f;

    [SerializeField]
    private float spawnHeightOffset = 0.5f;

    [SerializeField]
    private PushProjectile2D projectilePrefab;

    [SerializeField]
    private LayerMask targetLayerMask;

    [SerializeField]
    private Vector2 bodySize = new Vector2(1.8f, 1f);

    /// <summary>
    /// Time.time of the next shot; Start sets it to the current time, so the first shot fires on
    /// the first unpaused Update.
    /// </summary>
    private float nextFireTime;

    private void Reset()
    {
        Configure();
    }

    private void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        Configure();
        nextFireTime = Time.time;
    }

    private void OnValidate()
    {
        fireInterval = Mathf.Max(0.01f, fireInterval);
        projectileSpeed = Mathf.Max(0f, projectileSpeed);
        projectileLifetime = Mathf.Max(0.01f, projectileLifetime);
        pushImpulse = Mathf.Max(0f, pushImpulse);
        spawnOffset = Mathf.Max(0f, spawnOffset);
        bodySize.x = Mathf.Max(0.01f, bodySize.x);
        bodySize.y = Mathf.Max(0.01f, bodySize.y);
        Configure();
    }

    private void Update()
    {
        if (Time.timeScale == 0f)
        {
            return;
        }

        if (Time.time < nextFireTime)
        {
            return;
        }

        Fire();
        // The interval counts from the actual firing time, so a late frame delays later shots
        // instead of firing extra ones to catch up: interval 1 with a shot at 3.02 next fires at
        // 4.02.
        nextFireTime = Time.time + fireInterval;
    }

    public void SetShootDirection(Vector2 direction)
    {
        // A zero vector falls back to right; any other vector is stored normalized.
        shootDirection = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.right;
    }

    private void Configure()
    {
        int levelGeometryLayer = LayerMask.NameToLayer(LevelGeometryLayer);
        if (levelGeometryLayer >= 0)
        {
            gameObject.layer = levelGeometryLayer;
        }

        BoxCollider2D collider = GetComponent<BoxCollider2D>();
        collider.isTrigger = false;

        int playerLayer = LayerMask.NameToLayer(PlayerLayer);
        if (targetLayerMask.value == 0 && playerLayer >= 0)
        {
            targetLayerMask = 1 << playerLayer;
        }
    }

    private void Fire()
    {
        Vector2 direction = shootDirection.sqrMagnitude > 0f ? shootDirection.normalized : Vector2.right;
        // The spawn point sits spawnHeightOffset above the pivot and spawnOffset along the
        // direction; with the defaults, direction right and pivot (0,0), it is (0.65, 0.5).
        Vector2 spawnPosition = (Vector2)transform.position
            + (Vector2.up * spawnHeightOffset)
            + (direction * spawnOffset);
        // Without a prefab, a bare object is built with a sprite renderer, rigidbody, box collider
        // and projectile component.
        PushProjectile2D shot = projectilePrefab != null
            ? Instantiate(projectilePrefab, spawnPosition, Quaternion.identity)
            : CreateProjectile(spawnPosition);
        shot.Initialize(
            direction,
            projectileSpeed,
            projectileLifetime,
            pushImpulse,
            targetLayerMask);
        // The coroutine runs on this shooter, so deactivating or destroying the shooter stops it
        // before the projectile is removed.
        StartCoroutine(DestroyProjectileAfterLifetime(shot, projectileLifetime));
    }

    private static IEnumerator DestroyProjectileAfterLifetime(PushProjectile2D projectile, float lifetimeSeconds)
    {
        // The wait is at least 0.01 seconds; the null check covers projectiles already destroyed
        // by other means.
        yield return new WaitForSeconds(Mathf.Max(0.01f, lifetimeSeconds));

        if (projectile != null)
        {
            projectile.DestroySelf();
        }
    }

    private static PushProjectile2D CreateProjectile(Vector2 spawnPosition)
    {
        var projectileObject = new GameObject("Push Projectile 2D");
        projectileObject.transform.position = spawnPosition;
        projectileObject.AddComponent<SpriteRenderer>();
        projectileObject.AddComponent<Rigidbody2D>();
        projectileObject.AddComponent<BoxCollider2D>();
        return projectileObject.AddComponent<PushProjectile2D>();
    }

    /// <summary>
    /// Draws a line from the raised spawn marker to the spawn point and a box the size of the
    /// prefab's collider, or 0.4 units without one. The drawn offset is at least 0.5, even when
    /// spawnOffset is smaller.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Vector2 direction = shootDirection.sqrMagnitude > 0f ? shootDirection.normalized : Vector2.right;
        Vector2 spawnMarker = (Vector2)transform.position + (Vector2.up * spawnHeightOffset);
        Vector2 spawnPoint = spawnMarker + (direction * Mathf.Max(spawnOffset, 0.5f));
        Vector2 projectileSize = Vector2.one * 0.4f;
        if (projectilePrefab != null
            && projectilePrefab.TryGetComponent(out BoxCollider2D projectileCollider))
        {
            projectileSize = projectileCollider.size;
        }

        Gizmos.color = Color.white;
        Gizmos.DrawLine(spawnMarker, spawnPoint);
        Gizmos.DrawWireCube(spawnPoint, projectileSize);
    }
}
