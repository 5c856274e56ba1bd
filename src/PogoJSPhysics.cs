/*
 * Simulates a pogo-stick player with hand-rolled arcade physics and does not use a Rigidbody2D.
 * FixedUpdate reads the keyboard, integrates velocity and spin, then resolves collisions in a
 * fixed order: the stick foot spring, platform boxes, other players and hazards. Update only
 * copies the simulated position and angle onto the transform and the stick sprite. The state is a
 * body circle plus a stick whose foot can be locked to a platform point; while it is locked, the
 * angle is derived from the foot geometry instead of being integrated. Other scripts move the
 * player through Teleport, ApplyExternalImpulse, SetExternalVelocity and KnockOut, which also
 * reset the contact state.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

public sealed class PogoJSPhysics : MonoBehaviour
{
    /// <summary>
    /// Auto picks WASD for the first instance created (index 0) and arrow keys for every later one.
    /// </summary>
    private enum ControlScheme
    {
        AutoByPlayerIndex,
        Wasd,
        ArrowKeys,
    }

    [Header("Arcade Physics")]
    [SerializeField] private float gravity = 65f;
    [SerializeField] private float maxFallSpeed = 35f;
    [SerializeField] private float maxRotationSpeed = 10f;

    [Header("Controls")]
    [SerializeField] private ControlScheme controlScheme = ControlScheme.AutoByPlayerIndex;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip jumpClip;
    [SerializeField] private AudioClip playerBumpClip;
    [SerializeField, Range(0f, 2f)] private float jumpVolume = 0.7f;
    [SerializeField, Range(0f, 2f)] private float bumpVolume = 0.8f;

    [Header("Visual References")]
    [SerializeField] private Transform stickVisualTransform;

    [Header("Screen Bounds")]
    [SerializeField] private bool useMaxHeightLimit;
    /// <summary>
    /// World-space Y that the top of the body circle may not pass, enforced only when
    /// useMaxHeightLimit is set.
    /// </summary>
    [SerializeField] private float maxHeight = 2.54f;

    [Header("Player & Stick Size")]
    [SerializeField] private float radius = 0.4f;
    /// <summary>
    /// Stick length from body centre to tip at rest; charge shortens the spring target linearly
    /// toward minLength, e.g. charge 0.5 gives 1.4 - 0.5 * 0.9 = 0.95.
    /// </summary>
    [SerializeField] private float restLength = 1.4f;
    [SerializeField] private float minLength = 0.5f;
    /// <summary>
    /// Spring stiffness; at dist 1.3 with target 1.4 the force is 100, which changes velocity by 2
    /// units/s per 0.02 s step, directed away from the foot.
    /// </summary>
    [SerializeField] private float springK = 1000f;

    [Header("Air Controls")]
    [SerializeField] private float rotationAccel = 40f;
    /// <summary>
    /// Per-step multiplier on spin speed, applied after the balance torque and before the clamp to
    /// maxRotationSpeed.
    /// </summary>
    [SerializeField] private float rotationDamping = 0.88f;

    [Header("Environment")]
    [SerializeField] private LayerMask groundLayerMask;
    [SerializeField] private LayerMask hazardLayerMask;

    [Header("Roly-Poly Balance (Auto-Upright)")]
    [Tooltip("Speed of manual leaning on the ground.")]
    [SerializeField] private float groundLeanSpeed = 35f;

    [Tooltip("How strongly the body snaps back to vertical when keys are released.")]
    [SerializeField] private float rolyPolyStiffness = 120f;

    [Tooltip("Damping applied to the snap-back to prevent endless wobbling.")]
    [SerializeField] private float rolyPolyDamping = 0.85f;

    [Tooltip("Max lean angle ratio (0.85 = ~58 degrees). Prevents falling over completely!")]
    [SerializeField] private float maxTiltRatio = 0.85f;

    [Tooltip("Horizontal friction on the ground.")]
    [SerializeField] private float groundFriction = 0.85f;

    [Tooltip("Makes the pogo end behave like the heavy bottom of a roly-poly toy.")]
    [SerializeField] private float bottomHeavyTorque = 26f;
    [SerializeField] private float bottomHeavyDamping = 4f;
    /// <summary>
    /// Degrees; beyond this tilt a stick or foot touchdown is refused, and a body landing is turned
    /// into a side-landing recovery instead.
    /// </summary>
    [SerializeField] private float maxStableLandingAngle = 65f;
    [SerializeField] private float sideLandingPop = 10f;
    [SerializeField] private float sideLandingSpin = 4f;

    [Header("Jump")]
    [SerializeField] private float chargeRate = 4f;
    [SerializeField] private float jumpForce = 32f;

    [Header("Player Collision")]
    [SerializeField] private bool collideWithPlayers = true;
    [SerializeField] private float playerCollisionPadding = 0.05f;
    [SerializeField] private float playerCollisionBounce = 0.65f;
    [SerializeField] private float playerCollisionPush = 8f;
    [SerializeField] private float playerCollisionSpin = 4f;

    [Header("Animation")]
    [SerializeField] private SpriteRenderer bodyRenderer;
    [SerializeField] private Sprite normalSprite;
    [SerializeField] private Sprite squatSprite;

    // Internal physics fields
    private Vector2 pos;

    public Vector2 Position
    {
        get { return pos; }
    }

    public float Radius
    {
        get { return radius; }
    }

    private float vx;
    private float vy;
    /// <summary>
    /// Tilt in radians, with 0 meaning the stick points straight down; a positive angle moves the
    /// tip to the left (tip = pos - (sin, cos) * length).
    /// </summary>
    private float angle;
    private float va;

    /// <summary>
    /// True while the stick tip is pinned to (footX, footY) on lockedPlatform; the body then hangs
    /// on a spring to that point.
    /// </summary>
    private bool footLocked;
    private float footX;
    private float footY;
    /// <summary>
    /// Jump charge, 0 to 1, filled by holding jump and consumed on release.
    /// </summary>
    private float charge;

    /// <summary>
    /// Position and angle at the start of the current step, used to detect the body or the tip
    /// crossing a platform top between steps.
    /// </summary>
    private Vector2 previousPos;
    private float previousAngle;
    private Collider2D lockedPlatform;

    // Player Index and control selection
    private static int playerCounter;
    private int myIndex;
    private ControlScheme resolvedControlScheme;
    /// <summary>
    /// Counts down after an external impulse; while positive, ResolveCollisions will not lock the
    /// foot.
    /// </summary>
    private float launchLockoutTimer;
    private bool isKnockedOut;

    /// <summary>
    /// Resolves the control scheme once, so changing controlScheme at runtime has no effect. If no
    /// hazard mask was assigned, it falls back to a layer named "Hazard"; NameToLayer returns -1
    /// when that layer is missing, and the mask then stays empty, which turns hazard checks off.
    /// </summary>
    private void Awake()
    {
        myIndex = playerCounter++;
        resolvedControlScheme = ResolveControlScheme();
        if (hazardLayerMask.value == 0)
        {
            int hazardLayer = LayerMask.NameToLayer("Hazard");
            if (hazardLayer >= 0)
            {
                hazardLayerMask = 1 << hazardLayer;
            }
        }
    }

    private ControlScheme ResolveControlScheme()
    {
        if (controlScheme != ControlScheme.AutoByPlayerIndex)
        {
            return controlScheme;
        }

        return myIndex == 0 ? ControlScheme.Wasd : ControlScheme.ArrowKeys;
    }

    private void OnDestroy()
    {
        playerCounter = 0;
    }

    /// <summary>
    /// Freezes the player into a fall: input, collisions and hazards are skipped until Teleport,
    /// ApplyExternalImpulse or SetExternalVelocity clears isKnockedOut.
    /// </summary>
    public void KnockOut()
    {
        isKnockedOut = true;
        vx = 0f;
        vy = -5f;
        charge = 0f;
        footLocked = false;
        lockedPlatform = null;
    }

    private void Start()
    {
        pos = transform.position;
    }

    /// <summary>
    /// Rendering follows the simulation only; moving the transform from outside is overwritten on
    /// the next frame, so relocate through Teleport instead.
    /// </summary>
    private void Update()
    {
        transform.position = pos;
        transform.rotation = Quaternion.Euler(0f, 0f, -angle * Mathf.Rad2Deg);
        UpdateStickVisual();
    }

    /// <summary>
    /// Shows the real body-to-foot distance while locked, and otherwise the charge-shortened
    /// length, e.g. charge 1 shows minLength.
    /// </summary>
    private void UpdateStickVisual()
    {
        if (stickVisualTransform == null)
        {
            return;
        }

        float displayLength;

        if (footLocked)
        {
            displayLength = Vector2.Distance(pos, new Vector2(footX, footY));
        }
        else
        {
            displayLength = restLength - (charge * (restLength - minLength));
        }

        stickVisualTransform.localScale = new Vector3(
            stickVisualTransform.localScale.x,
            displayLength,
            1f
        );

        stickVisualTransform.localPosition = new Vector3(0f, -displayLength / 2f, 0f);
    }

    private void FixedUpdate()
    {
        HandleInputAndSimulation(Time.fixedDeltaTime);
    }

    /// <summary>
    /// Resets velocities, spin, foot contact, charge, lockout and knockout; the angle is kept.
    /// </summary>
    public void Teleport(Vector2 newPosition)
    {
        pos = newPosition;
        transform.position = newPosition;
        vx = 0f;
        vy = 0f;
        va = 0f;
        footLocked = false;
        lockedPlatform = null;
        charge = 0f;
        launchLockoutTimer = 0f;
        isKnockedOut = false;
    }

    /// <summary>
    /// C# % keeps the sign of the dividend, so the remainder lies in (-2π, 2π) and one fold brings
    /// it to [-π, π], e.g. angle 4 becomes 4 - 2π ≈ -2.28.
    /// </summary>
    private float GetNormalizedAngle()
    {
        float normalized = angle % (Mathf.PI * 2f);

        if (normalized > Mathf.PI)
        {
            normalized -= Mathf.PI * 2f;
        }
        else if (normalized < -Mathf.PI)
        {
            normalized += Mathf.PI * 2f;
        }

        return normalized;
    }

    private bool IsLeftPressed(Keyboard keyboard)
    {
        if (resolvedControlScheme == ControlScheme.Wasd)
        {
            return keyboard.aKey.isPressed;
        }

        return keyboard.leftArrowKey.isPressed;
    }

    private bool IsRightPressed(Keyboard keyboard)
    {
        if (resolvedControlScheme == ControlScheme.Wasd)
        {
            return keyboard.dKey.isPressed;
        }

        return keyboard.rightArrowKey.isPressed;
    }

    private bool IsJumpPressed(Keyboard keyboard)
    {
        if (resolvedControlScheme == ControlScheme.Wasd)
        {
            return keyboard.wKey.isPressed;
        }

        return keyboard.upArrowKey.isPressed;
    }

    /// <summary>
    /// One fixed step: input, spin and balance, charge, gravity, ceiling probe, the foot-locked
    /// spring or air drag, integration, height clamp, then platform, player and hazard resolution.
    /// The previous position and angle must be captured before anything moves, because the crossing
    /// tests later in the step compare against them.
    /// </summary>
    private void HandleInputAndSimulation(float dt)
    {
        // Knocked-out players fall and spin at 15 rad/s without any collision, so they drop
        // through platforms.
        if (isKnockedOut)
        {
            vy -= gravity * dt;
            if (vy < -maxFallSpeed) vy = -maxFallSpeed;
            angle += 15f * dt;
            pos.y += vy * dt;
            return;
        }

        Keyboard keyboard = Keyboard.current;

        // With no keyboard present the whole step is skipped, including gravity.
        if (keyboard == null)
        {
            return;
        }

        previousPos = pos;
        previousAngle = angle;

        if (launchLockoutTimer > 0f)
        {
            launchLockoutTimer -= dt;
        }

        bool leftPressed = IsLeftPressed(keyboard);
        bool rightPressed = IsRightPressed(keyboard);
        bool isLeaning = leftPressed || rightPressed;
        bool upPressed = IsJumpPressed(keyboard);

        // Holding both directions cancels the spin input but still counts as leaning.
        if (leftPressed)
        {
            va -= rotationAccel * dt;
        }

        if (rightPressed)
        {
            va += rotationAccel * dt;
        }

        // Balance torque and its damping act on va before the general rotation damping, so spin
        // decays twice per step.
        ApplyBottomHeavyBalance(dt, isLeaning);

        va *= rotationDamping;

        if (va > maxRotationSpeed)
        {
            va = maxRotationSpeed;
        }

        if (va < -maxRotationSpeed)
        {
            va = -maxRotationSpeed;
        }

        // While locked, the angle is recomputed from the foot offset further down, so integrated
        // spin only matters in the air.
        if (!footLocked)
        {
            angle += va * dt;
        }

        bool hasJumpedThisFrame = false;

        // Holding jump fills the charge at chargeRate per second, so a full charge takes 0.25 s at
        // the default rate of 4.
        if (upPressed)
        {
            bodyRenderer.sprite = squatSprite;
            charge += chargeRate * dt;

            if (charge > 1f)
            {
                charge = 1f;
            }
        }
        else
        {
            // Releasing with any charge marks this as the jump step; the charge itself is spent
            // only in the locked branch or discarded in the air branch.
            if (charge > 0f)
            {
                hasJumpedThisFrame = true;
            }

            bodyRenderer.sprite = normalSprite;
        }

        float springTargetLength = restLength;

        // On the release step the spring target goes back to rest length, so the jump impulse acts
        // on a fully relaxed spring.
        if (charge > 0f && !hasJumpedThisFrame)
        {
            springTargetLength = restLength - (charge * (restLength - minLength));
        }

        vy -= gravity * dt;

        if (vy < -maxFallSpeed)
        {
            vy = -maxFallSpeed;
        }

        // The upward ray covers this step's travel plus the radius, so a fast rising body hits a
        // thin ceiling instead of passing through it between steps.
        if (ResolveBodyGeometry() && vy > 0f)
        {
            float rayLength = vy * dt + radius;

            RaycastHit2D hit = Physics2D.Raycast(
                pos,
                Vector2.up,
                rayLength,
                groundLayerMask
            );

            // One-way platforms and WallShooter2D colliders are excluded here, so the body can
            // rise through them.
            if (hit.collider != null && ShouldResolveBodyAgainst(hit.collider))
            {
                pos.y = hit.point.y - radius;
                vy = -2f;
            }
        }

        // A destroyed collider compares equal to null in Unity, so a platform removed under the
        // foot drops the player and clears the charge.
        if (footLocked && lockedPlatform == null)
        {
            footLocked = false;
            charge = 0f;
        }

        // Spring contact: the body is kept above the foot level, tilt is limited, balance or lean
        // moves it sideways, and the spring pushes along the body-to-foot line.
        if (footLocked)
        {
            // If the bottom of the body dips below the foot height, it is lifted back, downward
            // speed is removed and sideways speed is cut by 20 %.
            if (pos.y - radius < footY)
            {
                pos.y = footY + radius;

                if (vy < 0f)
                {
                    vy = 0f;
                }

                vx *= 0.8f;
            }

            float offsetX = footX - pos.x;
            float offsetY = footY - pos.y;
            float dist = Mathf.Sqrt((offsetX * offsetX) + (offsetY * offsetY));

            if (dist > 0f)
            {
                // Horizontal offset is capped at maxTiltRatio times the stick length, and velocity
                // that would push past the cap is zeroed.
                float maxStableTilt = dist * maxTiltRatio;

                if (offsetX > maxStableTilt)
                {
                    pos.x = footX - maxStableTilt;
                    if (vx < 0f)
                    {
                        vx = 0f;
                    }

                    offsetX = maxStableTilt;
                }
                else if (offsetX < -maxStableTilt)
                {
                    pos.x = footX + maxStableTilt;
                    if (vx > 0f)
                    {
                        vx = 0f;
                    }

                    offsetX = -maxStableTilt;
                }

                dist = Mathf.Sqrt((offsetX * offsetX) + (offsetY * offsetY));
                // The angle follows directly from the offset, e.g. a foot 0.3 left of and 1.2
                // below the body gives atan2(0.3, 1.2) ≈ 0.245 rad.
                angle = Mathf.Atan2(-offsetX, -offsetY);

                // Unit vector pointing from the body toward the foot; the spring, the hard stop
                // and the jump all act along it.
                float normalX = offsetX / dist;
                float normalY = offsetY / dist;

                // Near full compression with no charge, falling stops so the body does not bounce
                // off the hard stop.
                if (dist <= (minLength + 0.05f) && vy < 0f && charge == 0f)
                {
                    vy = 0f;
                }

                if (isLeaning)
                {
                    if (leftPressed)
                    {
                        vx -= groundLeanSpeed * dt;
                    }

                    if (rightPressed)
                    {
                        vx += groundLeanSpeed * dt;
                    }
                }
                else
                {
                    // Without lean input the body is pulled back over the foot, e.g. offsetX 0.3
                    // adds 0.3 * 120 * 0.02 = 0.72 at a 0.02 s step before the 0.85 damping.
                    vx += offsetX * rolyPolyStiffness * dt;
                    vx *= rolyPolyDamping;
                }

                // Hard stop: the body is pushed back out to minLength along the stick, and any
                // velocity component still heading toward the foot is removed.
                if (dist < minLength)
                {
                    float overlap = minLength - dist;
                    pos.x -= normalX * overlap;
                    pos.y -= normalY * overlap;
                    dist = minLength;

                    float outwardVelocity = vx * normalX + vy * normalY;

                    if (outwardVelocity > 0f)
                    {
                        vx -= normalX * outwardVelocity;
                        vy -= normalY * outwardVelocity;
                    }
                }

                // Positive when the stick is shorter than its target, so subtracting along the
                // normal pushes the body away from the foot.
                float correctionForce = (springTargetLength - dist) * springK;

                vx -= normalX * correctionForce * dt;
                vy -= normalY * correctionForce * dt;

                // Ground friction and a fixed 0.94 vertical damping run every locked step, which
                // keeps the spring from oscillating.
                vx *= groundFriction;
                vy *= 0.94f;

                if (Mathf.Abs(vx) < 0.1f && isLeaning == false)
                {
                    vx = 0f;
                }

                // The jump impulse points away from the foot and scales with charge, e.g. a full
                // charge while upright adds 32 to vy. Spin comes from the lean, e.g. offsetX 0.3
                // gives va = -0.9.
                if (hasJumpedThisFrame)
                {
                    float dynamicJumpPower = jumpForce * charge;

                    vx -= normalX * dynamicJumpPower;
                    vy -= normalY * dynamicJumpPower;

                    charge = 0f;
                    footLocked = false;
                    lockedPlatform = null;
                    va = -offsetX * 3f;

                    if (audioSource != null && jumpClip != null)
                    {
                        audioSource.pitch = Random.Range(0.9f, 1.1f);
                        audioSource.PlayOneShot(jumpClip, jumpVolume);
                    }
                }
            }

            // Stretching more than 0.15 past rest length with no charge releases the foot, for
            // example when the body is carried upward by an outside push.
            if (dist > restLength + 0.15f && !hasJumpedThisFrame && charge == 0f)
            {
                footLocked = false;
                lockedPlatform = null;
            }
        }
        else
        {
            // Releasing jump in the air throws the stored charge away without any impulse.
            if (hasJumpedThisFrame)
            {
                charge = 0f;
            }

            // The 1 % per-step air drag applies only while not locked.
            vx *= 0.99f;
        }

        pos.x += vx * dt;
        pos.y += vy * dt;

        if (useMaxHeightLimit)
        {
            if (pos.y + radius > maxHeight)
            {
                pos.y = maxHeight - radius;
                if (vy > 0f) vy = 0f;
            }
        }

        // Platforms are resolved before players and hazards, so those checks see the position
        // after it has been pushed out of the ground.
        ResolveCollisions(upPressed);
        ResolvePlayerCollisions();
        ResolveHazardContacts();
    }

    /// <summary>
    /// Adds to the current velocity, while SetExternalVelocity replaces it. Both detach the foot,
    /// drop the charge, clear a knockout and start the 0.3 s lockout that stops ResolveCollisions
    /// from locking the foot straight back.
    /// </summary>
    public void ApplyExternalImpulse(Vector2 impulse)
    {
        vx += impulse.x;
        vy += impulse.y;
        charge = 0f;
        footLocked = false;
        lockedPlatform = null;
        launchLockoutTimer = 0.3f;
        isKnockedOut = false;
    }

    public void SetExternalVelocity(Vector2 velocity)
    {
        vx = velocity.x;
        vy = velocity.y;
        charge = 0f;
        footLocked = false;
        lockedPlatform = null;
        launchLockoutTimer = 0.3f;
        isKnockedOut = false;
    }

    private static bool ResolveBodyGeometry()
    {
        return true;
    }

    /// <summary>
    /// Filters colliders the body should pass through: null, those with a PlatformEffector2D, and
    /// those with a WallShooter2D component.
    /// </summary>
    private static bool ShouldResolveBodyAgainst(Collider2D collider)
    {
        if (collider == null)
        {
            return false;
        }

        if (collider.TryGetComponent(out PlatformEffector2D _))
        {
            return false;
        }

        if (collider.TryGetComponent(out WallShooter2D _))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Every hazard collider overlapping the body circle gets a call; a collider with a SawHazard2D
    /// is not also checked for PushProjectile2D.
    /// </summary>
    private void ResolveHazardContacts()
    {
        if (hazardLayerMask.value == 0)
        {
            return;
        }

        Collider2D[] hits = Physics2D.OverlapCircleAll(pos, radius, hazardLayerMask);

        foreach (Collider2D hit in hits)
        {
            if (hit.TryGetComponent(out SawHazard2D saw))
            {
                saw.TryHitCustomPlayer(this);
                continue;
            }

            if (hit.TryGetComponent(out PushProjectile2D projectile))
            {
                projectile.TryHitCustomPlayer(this);
            }
        }
    }

    /// <summary>
    /// Pairwise circle separation and a half-and-half impulse exchange. Each pair is handled once
    /// per step by the instance with the lower instance ID, which writes both players' state.
    /// </summary>
    private void ResolvePlayerCollisions()
    {
        if (!collideWithPlayers)
        {
            return;
        }

        PogoJSPhysics[] players = UnityEngine.Object.FindObjectsByType<PogoJSPhysics>(FindObjectsSortMode.None);

        foreach (PogoJSPhysics otherPlayer in players)
        {
            if (otherPlayer == this || !otherPlayer.isActiveAndEnabled || GetInstanceID() > otherPlayer.GetInstanceID())
            {
                continue;
            }

            float minDistance = radius + otherPlayer.radius + playerCollisionPadding;
            Vector2 separation = otherPlayer.pos - pos;
            float sqrDistance = separation.sqrMagnitude;

            if (sqrDistance >= minDistance * minDistance)
            {
                continue;
            }

            float distance = Mathf.Sqrt(sqrDistance);
            Vector2 normal = distance > 0.001f ? separation / distance : Vector2.right;
            float overlap = minDistance - distance;
            // Each player moves half the overlap, e.g. an overlap of 0.1 moves each one 0.05 apart
            // along the normal.
            Vector2 positionCorrection = normal * (overlap * 0.5f);

            pos -= positionCorrection;
            otherPlayer.pos += positionCorrection;

            Vector2 myVelocity = new Vector2(vx, vy);
            Vector2 otherVelocity = new Vector2(otherPlayer.vx, otherPlayer.vy);
            float relativeApproach = Vector2.Dot(otherVelocity - myVelocity, normal);

            // A negative value means the players are approaching. The impulse is split equally,
            // e.g. an approach of -4 with bounce 0.65 gives 0.5 * 1.65 * 4 = 3.3.
            if (relativeApproach < 0f)
            {
                float impulseMagnitude = -(1f + playerCollisionBounce) * relativeApproach * 0.5f;
                Vector2 impulse = normal * impulseMagnitude;

                myVelocity -= impulse;
                otherVelocity += impulse;

                if (relativeApproach < -1.5f && audioSource != null && playerBumpClip != null)
                {
                    audioSource.pitch = Random.Range(0.85f, 1.15f);
                    // Volume grows with impact speed, clamped to between 0.2 and 1, then scaled,
                    // e.g. an approach of -4 gives 0.2 * 0.8 = 0.16.
                    float impactVol = Mathf.Clamp(Mathf.Abs(relativeApproach) * 0.05f, 0.2f, 1f) * bumpVolume;
                    audioSource.PlayOneShot(playerBumpClip, impactVol);
                }
            }

            // The push applies on every overlapping step, even when the players are already
            // separating, e.g. 8 * 0.02 = 0.16 of speed per step.
            Vector2 extraPush = normal * playerCollisionPush;
            myVelocity -= extraPush * Time.fixedDeltaTime;
            otherVelocity += extraPush * Time.fixedDeltaTime;

            vx = myVelocity.x;
            vy = myVelocity.y;
            otherPlayer.vx = otherVelocity.x;
            otherPlayer.vy = otherVelocity.y;

            float spinDirection = Mathf.Sign(normal.x);

            if (Mathf.Approximately(spinDirection, 0f))
            {
                spinDirection = 1f;
            }

            // Opposite spin is applied to the two players, with its direction chosen by which side
            // the other player is on.
            va += spinDirection * playerCollisionSpin;
            otherPlayer.va -= spinDirection * playerCollisionSpin;
        }
    }

    /// <summary>
    /// One 10x10 box query around the body gathers candidate ground colliders, and the same list is
    /// used for body contacts, foot landing and stick contacts. The order matters: body push-out
    /// first, then foot locking, then the stick check, then tip-over and side-landing recovery,
    /// which read the bodyRestsOnTop flag gathered in the first pass.
    /// </summary>
    private void ResolveCollisions(bool isUpPressed)
    {
        bool bodyRestsOnTop = false;

        float maxStableLandingRadians = maxStableLandingAngle * Mathf.Deg2Rad;
        Collider2D[] platforms = Physics2D.OverlapBoxAll(
            pos,
            new Vector2(10f, 10f),
            0f,
            groundLayerMask
        );

        if (ResolveBodyGeometry())
        {
            foreach (Collider2D platform in platforms)
            {
                if (!ShouldResolveBodyAgainst(platform))
                {
                    continue;
                }

                Bounds bounds = platform.bounds;
                PlatformEffector2D oneWayEffector = platform.GetComponent<PlatformEffector2D>();

                // A one-way platform is considered only when the body is not rising and its bottom
                // either crossed the top this step or rests within 0.08 of it.
                if (oneWayEffector != null && oneWayEffector.useOneWay)
                {
                    float previousBottom = previousPos.y - radius;
                    float currentBottom = pos.y - radius;
                    bool crossedTopThisFrame =
                        previousBottom >= bounds.max.y - 0.05f &&
                        currentBottom <= bounds.max.y + 0.05f;
                    bool isResting =
                        Mathf.Abs(currentBottom - bounds.max.y) <= 0.08f &&
                        vy <= 0f;

                    if (vy > 0f || (!crossedTopThisFrame && !isResting))
                    {
                        continue;
                    }
                }

                // The closest point on the box to the centre decides contact; penetration is the
                // radius minus the distance to that point.
                float clampedX = Mathf.Clamp(pos.x, bounds.min.x, bounds.max.x);
                float clampedY = Mathf.Clamp(pos.y, bounds.min.y, bounds.max.y);

                float deltaX = pos.x - clampedX;
                float deltaY = pos.y - clampedY;
                float distSq = deltaX * deltaX + deltaY * deltaY;

                if (distSq < radius * radius)
                {
                    float dist = Mathf.Sqrt(distSq);
                    float penetration;
                    Vector2 normal;

                    if (dist > 0.001f)
                    {
                        penetration = radius - dist;
                        normal = new Vector2(deltaX / dist, deltaY / dist);
                    }
                    else
                    {
                        float distanceToEdge;
                        normal = GetInsideBoxPushNormal(pos, bounds, out distanceToEdge);
                        penetration = radius + distanceToEdge;
                    }

                    if (oneWayEffector != null && oneWayEffector.useOneWay)
                    {
                        bool standingOnTop = normal.y > 0.5f;

                        if (!standingOnTop)
                        {
                            continue;
                        }
                    }

                    // The surface type follows the push direction: mostly up is ground, mostly
                    // down is a ceiling, and otherwise it is a wall that reverses sideways speed
                    // and keeps only 20 % of it.
                    pos += normal * penetration;

                    // A normal that is mostly upward counts as the body resting on a surface.
                    if (normal.y > 0.5f)
                    {
                        if (vy < 0f)
                        {
                            vy = 0f;
                        }

                        vx *= groundFriction;
                        bodyRestsOnTop = true;
                        TryTriggerCrumble(platform);
                    }
                    else if (normal.y < -0.5f)
                    {
                        if (vy > 0f)
                        {
                            vy = -0.1f;
                        }
                    }
                    else
                    {
                        vx *= -0.2f;
                    }
                }
            }
        }

        if (!footLocked)
        {
            // The tip is measured at rest length, and prevTipY reuses the current angle with the
            // previous position, so this test sees only vertical travel of the tip.
            float tipX = pos.x - (Mathf.Sin(angle) * restLength);
            float tipY = pos.y - (Mathf.Cos(angle) * restLength);
            float prevTipY = previousPos.y - (Mathf.Cos(angle) * restLength);
            bool landingIsReasonablyUpright = Mathf.Abs(GetNormalizedAngle()) <= maxStableLandingRadians;

            // Unlike the body pass, this loop does not filter colliders with
            // ShouldResolveBodyAgainst, and it takes the first qualifying platform.
            foreach (Collider2D p in platforms)
            {
                Bounds b = p.bounds;

                if (tipX > b.min.x - 0.1f && tipX < b.max.x + 0.10f)
                {
                    bool crossedTop = prevTipY >= b.max.y - 0.05f && tipY <= b.max.y + 0.05f;
                    bool isMovingDownwards = tipY <= prevTipY && crossedTop;

                    // Require the body to be physically above the platform top
                    bool isAbovePlatform = pos.y > b.max.y + (radius * 0.5f);

                    if (landingIsReasonablyUpright && isMovingDownwards && isAbovePlatform && launchLockoutTimer <= 0f)
                    {
                        footLocked = true;
                        footX = tipX;
                        footY = b.max.y;
                        lockedPlatform = p;
                        TryTriggerCrumble(p);

                        // Lifts the body so the rest-length tip sits exactly on the top and
                        // removes downward speed.
                        float dy = b.max.y - tipY;

                        if (dy > 0f)
                        {
                            pos.y += dy;

                            if (vy < 0f)
                            {
                                vy = 0f;
                            }
                        }

                        break;
                    }
                }
            }
        }

        ResolveStickAgainstPlatforms(platforms, maxStableLandingRadians);

        float currentNormAngle = GetNormalizedAngle();

        // Resting on the body while tilted more than 1.2 radians releases any foot lock.
        if (bodyRestsOnTop && Mathf.Abs(currentNormAngle) > 1.2f)
        {
            footLocked = false;
        }

        if (bodyRestsOnTop && !footLocked)
        {
            RecoverFromSideLanding(currentNormAngle, maxStableLandingRadians);
        }

        if (bodyRestsOnTop && !footLocked)
        {
            // While lying on the body, gravity-like torque turns the player toward upright.
            va -= Mathf.Sin(angle) * 3f * Time.fixedDeltaTime;

            // Charging while lying on the body does a roll-out hop: vy is set to half the jump
            // force, e.g. 16, with a spin of 12 against the lean. The direction is random when
            // nearly upright, and a 0.2 lift clears the surface contact.
            if (isUpPressed && charge > 0f)
            {
                vy = jumpForce * 0.5f;

                float rollDirection = Mathf.Sin(angle);

                if (Mathf.Abs(rollDirection) < 0.1f)
                {
                    rollDirection = (Random.value > 0.5f) ? 1f : -1f;
                }

                va = -Mathf.Sign(rollDirection) * 12f;

                charge = 0f;
                pos.y += 0.2f;
            }
        }
    }

    private void TryTriggerCrumble(Collider2D platform)
    {
        if (platform != null && platform.TryGetComponent(out CrumblingPlatform2D crumblingPlatform))
        {
            crumblingPlatform.TryCrumbleFromLanding(gameObject);
        }
    }

    /// <summary>
    /// Picks the face nearest the point, with ties going to the face tested first (left, right,
    /// down, up), and outputs that distance.
    /// </summary>
    private Vector2 GetInsideBoxPushNormal(Vector2 point, Bounds bounds, out float distanceToEdge)
    {
        float leftDistance = point.x - bounds.min.x;
        float rightDistance = bounds.max.x - point.x;
        float downDistance = point.y - bounds.min.y;
        float upDistance = bounds.max.y - point.y;

        distanceToEdge = leftDistance;
        Vector2 normal = Vector2.left;

        if (rightDistance < distanceToEdge)
        {
            distanceToEdge = rightDistance;
            normal = Vector2.right;
        }

        if (downDistance < distanceToEdge)
        {
            distanceToEdge = downDistance;
            normal = Vector2.down;
        }

        if (upDistance < distanceToEdge)
        {
            distanceToEdge = upDistance;
            normal = Vector2.up;
        }

        return normal;
    }

    /// <summary>
    /// Checks the stick swept between the previous and the current pose, so a rotating tip can land
    /// too. A tip crossing a platform top locks the foot and stops the search; crossing a side face
    /// while moving into it knocks the player away. If several faces match, the last one wins
    /// unless a top match is found later.
    /// </summary>
    private void ResolveStickAgainstPlatforms(Collider2D[] platforms, float maxStableLandingRadians)
    {
        if (footLocked)
        {
            return;
        }

        Vector2 stickDirection = new Vector2(-Mathf.Sin(angle), -Mathf.Cos(angle));
        Vector2 currentTip = pos + (stickDirection * restLength);
        Vector2 previousStickDirection = new Vector2(-Mathf.Sin(previousAngle), -Mathf.Cos(previousAngle));
        Vector2 previousTip = previousPos + (previousStickDirection * restLength);
        Collider2D hitPlatform = null;
        Vector2 hitPoint = Vector2.zero;
        bool blockedHorizontally = false;

        foreach (Collider2D platform in platforms)
        {
            Bounds bounds = platform.bounds;
            bool tipIsAboveTop = currentTip.x >= bounds.min.x - 0.05f && currentTip.x <= bounds.max.x + 0.05f;
            bool crossedTop = previousTip.y >= bounds.max.y - 0.02f && currentTip.y <= bounds.max.y + 0.02f;

            if (tipIsAboveTop && crossedTop && pos.y > bounds.max.y)
            {
                hitPlatform = platform;
                hitPoint = new Vector2(currentTip.x, bounds.max.y);
                blockedHorizontally = false;
                break;
            }

            bool tipIsBesideHeight = currentTip.y >= bounds.min.y && currentTip.y <= bounds.max.y;
            bool hitLeftFace = previousTip.x <= bounds.min.x + 0.02f && currentTip.x >= bounds.min.x - 0.02f;
            bool hitRightFace = previousTip.x >= bounds.max.x - 0.02f && currentTip.x <= bounds.max.x + 0.02f;

            if (tipIsBesideHeight && hitLeftFace && vx > 0f)
            {
                hitPlatform = platform;
                hitPoint = new Vector2(bounds.min.x, currentTip.y);
                blockedHorizontally = true;
            }
            else if (tipIsBesideHeight && hitRightFace && vx < 0f)
            {
                hitPlatform = platform;
                hitPoint = new Vector2(bounds.max.x, currentTip.y);
                blockedHorizontally = true;
            }
        }

        if (hitPlatform == null)
        {
            return;
        }

        // The knockback points away from the hit face, e.g. jumpForce 32 gives vx ±22.4, vy at
        // least 12.8 and a spin of 10.
        if (blockedHorizontally)
        {
            float knockDirection = hitPoint.x < pos.x ? 1f : -1f;
            vx = knockDirection * jumpForce * 0.7f;
            vy = Mathf.Max(vy, jumpForce * 0.4f);
            va = -knockDirection * 10f;
            return;
        }

        // A touchdown that is too tilted does not lock; it is handed to side-landing recovery
        // instead.
        if (Mathf.Abs(GetNormalizedAngle()) > maxStableLandingRadians)
        {
            RecoverFromSideLanding(GetNormalizedAngle(), maxStableLandingRadians);
            return;
        }

        pos.y += hitPoint.y - currentTip.y;

        if (vy < 0f)
        {
            vy = 0f;
        }

        footLocked = true;
        footX = hitPoint.x;
        footY = hitPoint.y;
        lockedPlatform = hitPlatform;
        TryTriggerCrumble(hitPlatform);
    }

    /// <summary>
    /// Spring-like torque toward upright, scaled by the normalized tilt. Damping drops to 35 %
    /// while leaning so that input is not fought, e.g. a factor of 0.92 normally versus 0.972 while
    /// leaning at a 0.02 s step.
    /// </summary>
    private void ApplyBottomHeavyBalance(float dt, bool isLeaning)
    {
        float normalizedAngle = GetNormalizedAngle();
        float damping = isLeaning ? bottomHeavyDamping * 0.35f : bottomHeavyDamping;

        va += -normalizedAngle * bottomHeavyTorque * dt;
        va *= Mathf.Clamp01(1f - damping * dt);
    }

    /// <summary>
    /// Only acts beyond the landing limit. It snaps the angle back to the limit, spins toward
    /// upright at no less than sideLandingSpin, and pops upward. For example, at 1.5 rad with a 65°
    /// (≈1.134 rad) limit, the angle becomes 1.134, va becomes -max(|va|/2, 4) and vy becomes at
    /// least 10.
    /// </summary>
    private void RecoverFromSideLanding(float currentNormAngle, float maxStableLandingRadians)
    {
        if (Mathf.Abs(currentNormAngle) <= maxStableLandingRadians)
        {
            return;
        }

        float outwardSign = Mathf.Sign(currentNormAngle);
        angle = outwardSign * maxStableLandingRadians;
        va = -outwardSign * Mathf.Max(Mathf.Abs(va) * 0.5f, sideLandingSpin);
        vy = Mathf.Max(vy, sideLandingPop);
    }

    /// <summary>
    /// In edit mode the position is read from the transform so the gizmo follows the editor
    /// handles. The stick is drawn with the same length rules as the sprite, with a 0.4-wide bar
    /// across the tip.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            pos = transform.position;
        }

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(pos, radius);

        float displayLength = restLength;

        if (Application.isPlaying)
        {
            if (footLocked)
            {
                displayLength = Mathf.Sqrt(
                    Mathf.Pow(footX - pos.x, 2f) + Mathf.Pow(footY - pos.y, 2f)
                );
            }
            else
            {
                displayLength = restLength - (charge * (restLength - minLength));
            }
        }

        Vector2 stickEnd = pos + new Vector2(
            -Mathf.Sin(angle) * displayLength,
            -Mathf.Cos(angle) * displayLength
        );

        Gizmos.color = Color.white;
        Gizmos.DrawLine(pos, stickEnd);

        Vector2 stickPerp = new Vector2(-Mathf.Cos(angle), Mathf.Sin(angle));
        Gizmos.DrawLine(
            stickEnd - (stickPerp * 0.2f),
            stickEnd + (stickPerp * 0.2f)
        );
    }
}
