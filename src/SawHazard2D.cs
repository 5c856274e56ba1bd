/*
 * Spinning saw hazard that bounces and damages bodies on layers in its target mask. Configure runs
 * from Reset, Start and OnValidate; it sets up a kinematic body and a solid circle collider, moves
 * the object to the Hazard layer and fills an empty mask with the Player layer. First contact
 * pushes the body away and tries damage, while later contact frames only try damage. Per-body
 * cooldown times limit how often damage lands. TryHitCustomPlayer handles PogoJSPhysics players
 * with its own cooldown table and knocks them out.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
public sealed class SawHazard2D : MonoBehaviour
{
    private const string HazardLayer = "Hazard";
    private const string PlayerLayer = "Player";
    /// <summary>
    /// The collider radius is twice the configured radius, so radius 0.5 gives a collider of radius
    /// 1.
    /// </summary>
    private const float ColliderRadiusMultiplier = 2f;

    [Header("Audio")]
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip hitSoundClip;

    [Range(0f, 1f)]
    [SerializeField]
    private float hitSoundVolume = 0.8f;

    [SerializeField]
    private int damageAmount = 1;

    [SerializeField]
    private float hitCooldown = 0.5f;

    [SerializeField]
    private LayerMask targetLayerMask;

    [SerializeField]
    private float radius = 0.5f;

    [Header("Bounce on touch")]
    [SerializeField]
    private float bounceForce = 12f;

    [Header("Rotation speed")]
    [SerializeField]
    private Vector3 rotationSpeed = new Vector3(0f, 0f, 50f);

    [SerializeField]
    private DamageDealtEvent onDamageDealt;

    /// <summary>
    /// Earliest Time.time at which each rigidbody may be damaged again.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<Rigidbody2D, float> nextHitTimes = new System.Collections.Generic.Dictionary<Rigidbody2D, float>();
    private readonly System.Collections.Generic.Dictionary<PogoJSPhysics, float> nextCustomHitTimes = new System.Collections.Generic.Dictionary<PogoJSPhysics, float>();
    [SerializeField]
    private Sprite collisionSprite;
    private SpriteRenderer spriteRenderer;

    public int DamageAmount => damageAmount;
    public float HitCooldown => hitCooldown;
    public LayerMask TargetLayerMask => targetLayerMask;

    private void Reset()
    {
        Configure();
    }

    private void Start()
    {
        Configure();
    }

    private void Update()
    {
        transform.Rotate(rotationSpeed * Time.deltaTime);
    }

    private void Awake()
    {
        // GetComponent returns null when no SpriteRenderer is present; PlayHitSound then skips
        // the sprite swap.
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void OnValidate()
    {
        // Clamps inspector values to usable ranges before reapplying them to the components.
        damageAmount = Mathf.Max(0, damageAmount);
        hitCooldown = Mathf.Max(0f, hitCooldown);
        radius = Mathf.Max(0.01f, radius);
        bounceForce = Mathf.Max(0f, bounceForce);
        Configure();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Bit n of the mask marks layer n as a target; for example, layer 8 is tested against 1 <<
        // 8 = 256.
        if ((targetLayerMask.value & (1 << collision.gameObject.layer)) == 0)
        {
            return;
        }

        Rigidbody2D targetBody = collision.rigidbody;
        if (targetBody == null)
        {
            return;
        }

        // Only the first contact bounces; stay frames retry damage once the cooldown ends.
        Bounce(targetBody, collision.transform.position);
        TryDamage(targetBody, collision.collider);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if ((targetLayerMask.value & (1 << collision.gameObject.layer)) == 0)
        {
            return;
        }

        Rigidbody2D targetBody = collision.rigidbody;
        if (targetBody != null)
        {
            TryDamage(targetBody, collision.collider);
        }
    }

    /// <summary>
    /// Returns true only when the player is on a target layer and off cooldown; it then knocks the
    /// player out and plays the hit effects, but raises no damage event.
    /// </summary>
    public bool TryHitCustomPlayer(PogoJSPhysics player)
    {
        if (player == null || (targetLayerMask.value & (1 << player.gameObject.layer)) == 0)
        {
            return false;
        }

        float now = Time.time;
        if (nextCustomHitTimes.TryGetValue(player, out float nextHitTime) && now < nextHitTime)
        {
            return false;
        }

        nextCustomHitTimes[player] = now + hitCooldown;
        player.KnockOut();
        PlayHitSound();
        return true;
    }

    /// <summary>
    /// Sets the target's velocity to bounceForce along the line from the saw centre to the target,
    /// discarding its previous velocity; a near-zero direction falls back to straight up.
    /// </summary>
    private void Bounce(Rigidbody2D targetBody, Vector2 targetPosition)
    {
        Vector2 direction = (targetPosition - (Vector2)transform.position).normalized;
        if (direction.sqrMagnitude < 0.001f)
        {
            direction = Vector2.up;
        }

        targetBody.linearVelocity = direction * bounceForce;
    }

    private void TryDamage(Rigidbody2D targetBody, Collider2D sourceCollider)
    {
        float now = Time.time;
        if (nextHitTimes.TryGetValue(targetBody, out float nextHitTime) && now < nextHitTime)
        {
            return;
        }

        // With hitCooldown 0.5, a hit at time 2.0 blocks further damage to that body until 2.5.
        nextHitTimes[targetBody] = now + hitCooldown;
        GameObject hitObject = targetBody.gameObject;
        // The hit point is the spot on the target's collider nearest the saw centre.
        var hit = new DamageHit2D(
            gameObject,
            hitObject,
            damageAmount,
            sourceCollider.ClosestPoint(transform.position),
            Vector2.zero);

        // Damage goes to the first receiver found on the object or its parents; the event and
        // sound still fire when there is none.
        IDamageReceiver2D receiver = hitObject.GetComponentInParent<IDamageReceiver2D>();
        receiver?.ReceiveDamage(hit);
        onDamageDealt?.Invoke(hitObject, damageAmount);
        PlayHitSound();
    }

    private void PlayHitSound()
    {
        if (audioSource != null && hitSoundClip != null)
        {
            // Pitch varies by up to 10 percent on each hit.
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.PlayOneShot(hitSoundClip, hitSoundVolume);
        }
        if (spriteRenderer != null)
        {
            // After a hit the sprite becomes collisionSprite and is not switched back here.
            spriteRenderer.sprite = collisionSprite;
        }
    }

    private void Configure()
    {
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        // A kinematic body is not moved by gravity or collisions; full kinematic contacts let it
        // report contacts with all body types.
        body.bodyType = RigidbodyType2D.Kinematic;
        body.gravityScale = 0f;
        body.freezeRotation = true;
        body.useFullKinematicContacts = true;

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        CircleCollider2D hitbox = GetComponent<CircleCollider2D>();
        hitbox.radius = radius * ColliderRadiusMultiplier;
        hitbox.offset = Vector2.zero;
        hitbox.isTrigger = false;

        int hazardLayer = LayerMask.NameToLayer(HazardLayer);
        if (hazardLayer >= 0)
        {
            gameObject.layer = hazardLayer;
        }

        int playerLayer = LayerMask.NameToLayer(PlayerLayer);
        // The mask is only filled while it is empty, so a mask set in the inspector is kept.
        if (targetLayerMask.value == 0 && playerLayer >= 0)
        {
            targetLayerMask = 1 << playerLayer;
        }
    }

    [System.Serializable]
    public sealed class DamageDealtEvent : UnityEvent<GameObject, int>
    {
    }
}
