/*
 * A physics projectile that flies in a direction, bounces off whatever it hits, pushes a body on
 * the target layers at most once, and removes itself when its lifetime ends. Configure makes the
 * rigidbody dynamic, affected by gravity and non-rotating, and puts the projectile on the Hazard
 * layer. It also makes its collider ignore the LevelGeometry and Hazard layers and fills an empty
 * target mask with Player. ApplyVelocity sets the velocity from direction and speed, and
 * Initialize lets a spawner replace every setting at once. TryHitCustomPlayer handles
 * PogoJSPhysics players by applying an impulse through that component and destroying the
 * projectile.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public sealed class PushProjectile2D : MonoBehaviour
{
    private const string HazardLayer = "Hazard";
    private const string PlayerLayer = "Player";
    private const string LevelGeometryLayer = "LevelGeometry";

    [SerializeField] private Vector2 direction = Vector2.right;
    [SerializeField] private float speed = 14f;
    [SerializeField] private float lifetime = 3f;
    [SerializeField] private LayerMask targetLayerMask;

    [Header("Push on hit")]
    [SerializeField] private float pushImpulse = 14f;
    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip hitSoundClip;
    [Range(0f, 1f)] [SerializeField] private float hitSoundVolume = 0.8f;

    private Rigidbody2D body;
    private float timeAlive;
    /// <summary>
    /// Limits the push to one hit per projectile; it is cleared in OnEnable and Initialize.
    /// </summary>
    private bool hasHitPlayer;

    private void Reset()
    {
        Configure();
    }

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
    }

    private void OnEnable()
    {
        // Resets the timer and the hit flag each time the object is enabled, so a re-enabled
        // projectile starts fresh.
        timeAlive = 0f;
        hasHitPlayer = false;
    }

    private void Start()
    {
        Configure();
        // Configure runs first so the launch velocity is set on the body after it has been made
        // dynamic.
        ApplyVelocity();
    }

    private void OnValidate()
    {
        speed = Mathf.Max(0f, speed);
        lifetime = Mathf.Max(0.01f, lifetime);
        pushImpulse = Mathf.Max(0f, pushImpulse);
        Configure();
    }

    private void Update()
    {
        timeAlive += Time.deltaTime;
        // With a lifetime of 3, the projectile is removed in the first frame where the summed
        // frame times reach 3.
        if (timeAlive >= lifetime)
        {
            DestroySelf();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // GetContact(0) below needs at least one contact.
        if (collision.contactCount == 0)
        {
            return;
        }

        // A target is pushed and the projectile still bounces; any other contact only bounces.
        if (((1 << collision.gameObject.layer) & targetLayerMask.value) != 0 && !hasHitPlayer)
        {
            hasHitPlayer = true;
            PushPlayer(collision);
        }

        Bounce(collision.GetContact(0).normal);
    }

    public void Initialize(Vector2 shootDirection, float projectileSpeed, float projectileLifetime, float playerPushImpulse, LayerMask targets)
    {
        // A zero vector falls back to right; normalizing means speed alone sets how fast it moves.
        direction = shootDirection.sqrMagnitude > 0f ? shootDirection.normalized : Vector2.right;
        speed = Mathf.Max(0f, projectileSpeed);
        lifetime = Mathf.Max(0.01f, projectileLifetime);
        pushImpulse = Mathf.Max(0f, playerPushImpulse);
        targetLayerMask = targets;
        timeAlive = 0f;
        hasHitPlayer = false;
        Configure();
        ApplyVelocity();
    }

    public bool TryHitCustomPlayer(PogoJSPhysics player)
    {
        // Returns false with no side effects when the player is null, was already hit, or is not
        // on a target layer.
        if (player == null || hasHitPlayer || ((1 << player.gameObject.layer) & targetLayerMask.value) == 0)
        {
            return false;
        }

        hasHitPlayer = true;

        Vector2 pushDirection = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.right;
        player.ApplyExternalImpulse(pushDirection * pushImpulse);

        // Plays at a point rather than on this object's AudioSource, because the object is
        // destroyed right after and its source would stop with it.
        PlayHitSound(hitSoundVolume, true);
        
        DestroySelf();
        return true;
    }

    public void DestroySelf()
    {
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    private void PushPlayer(Collision2D collision)
    {
        Rigidbody2D targetBody = collision.rigidbody;
        if (targetBody == null)
        {
            return;
        }

        Vector2 pushDirection = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.right;
        // An impulse changes velocity at once by impulse divided by mass: 14 on a body of mass 1
        // adds 14 units per second.
        targetBody.AddForce(pushDirection * pushImpulse, ForceMode2D.Impulse);
        
        PlayHitSound(hitSoundVolume, false); 
    }

    private void Bounce(Vector2 contactNormal)
    {
        if (body == null)
        {
            return;
        }

        // Reflects about the contact normal: direction (1,0) against normal (-1,0) becomes (-1,0).
        // ApplyVelocity then rebuilds the velocity from the stored direction and the full speed.
        direction = Vector2.Reflect(direction.normalized, contactNormal);
        ApplyVelocity();
        
        // Bounce sounds play at 40% of the hit volume.
        PlayHitSound(hitSoundVolume * 0.4f, false); 
    }

    private void PlayHitSound(float volume, bool isDestroying)
    {
        if (hitSoundClip == null)
        {
            return;
        }

        if (isDestroying)
        {
            AudioSource.PlayClipAtPoint(hitSoundClip, transform.position, volume);
        }
        else if (audioSource != null)
        {
            // A random pitch of 0.9 to 1.1 makes repeated hits sound different.
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.PlayOneShot(hitSoundClip, volume);
        }
    }

    private void Configure()
    {
        Rigidbody2D projectile = GetComponent<Rigidbody2D>();
        projectile.bodyType = RigidbodyType2D.Dynamic;
        projectile.gravityScale = 1f;
        projectile.freezeRotation = true;
        projectile.useFullKinematicContacts = false;
        projectile.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        projectile.interpolation = RigidbodyInterpolation2D.Interpolate;

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        BoxCollider2D projectileCollider = GetComponent<BoxCollider2D>();
        projectileCollider.offset = Vector2.zero;
        projectileCollider.isTrigger = false;

        // Builds the bitmask of layers the collider ignores; NameToLayer returns -1 for a missing
        // layer, and such layers are skipped.
        int excludedLayers = 0;
        int geometryLayer = LayerMask.NameToLayer(LevelGeometryLayer);
        int hazardLayer = LayerMask.NameToLayer(HazardLayer);
        if (geometryLayer >= 0)
        {
            excludedLayers |= 1 << geometryLayer;
        }

        if (hazardLayer >= 0)
        {
            excludedLayers |= 1 << hazardLayer;
        }

        projectileCollider.excludeLayers = new LayerMask { value = excludedLayers };

        if (hazardLayer >= 0)
        {
            gameObject.layer = hazardLayer;
        }

        int playerLayer = LayerMask.NameToLayer(PlayerLayer);
        // Fills only an empty mask, keeping one set in the inspector or by Initialize.
        if (targetLayerMask.value == 0 && playerLayer >= 0)
        {
            targetLayerMask = 1 << playerLayer;
        }

        // Assigns the body here as well, so Bounce and ApplyVelocity have one even when Configure
        // runs without Awake, as with Reset in the editor.
        body = projectile;
    }

    private void ApplyVelocity()
    {
        if (body == null)
        {
            return;
        }

        Vector2 launchDirection = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.right;
        body.linearVelocity = launchDirection * speed;
    }
}
