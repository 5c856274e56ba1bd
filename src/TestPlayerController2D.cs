/*
 * Drives a tilting pogo-stick body from keyboard input. Update reads the tilt keys and builds jump
 * charge, and FixedUpdate applies all physics. Each physics step circle-casts along the body's own
 * down axis to find ground within the stick length, which shrinks as charge grows. While grounded,
 * the body is held up like a spring, its foot is gripped against sliding, its rotation is steered
 * or levelled within caps, and a queued jump fires. In the air, only weaker steering applies.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public sealed class TestPlayerController2D : MonoBehaviour
{
    [Header("Rotation (Controlled & Capped)")]
    [Tooltip("Сила наклона")]
    [SerializeField] private float tiltAcceleration = 250f; 
    [Tooltip("МАКСИМАЛЬНАЯ скорость вращения (не даст крутиться как турбина)")]
    [SerializeField] private float maxGroundedSpeed = 120f; 
    [Tooltip("Лимит угла (не даст упасть)")]
    [SerializeField] private float maxGroundedTilt = 55f; 
    
    [SerializeField] private float autoBalanceForce = 20f;

    [Header("Shock Absorber (No Bounce)")]
    [SerializeField] private float stickLength = 1.5f; 
    [Tooltip("Сила выравнивания после сжатия при зарядке прыжка")]
    [SerializeField] private float recoveryPush = 400f;
    [Tooltip("Сцепление ноги с полом")]
    [Range(0f, 1f)]
    [SerializeField] private float stickGrip = 0.85f;

    [Header("Jump")]
    [SerializeField] private float baseJumpForce = 15f; 
    [SerializeField] private float maxChargeForce = 20f; 
    [SerializeField] private float chargeRate = 30f; 

    [Header("Geometry")]
    [SerializeField] private Vector2 colliderSize = new(0.8f, 0.8f);
    [SerializeField] private Vector2 colliderOffset = new(0f, 0.4f);
    [SerializeField] private float footRadius = 0.2f;
    [SerializeField] private LayerMask groundLayerMask;

    private Rigidbody2D body;
    private BoxCollider2D boxCollider;
    private float tiltInput;
    private bool isCharging;
    private float currentCharge;
    private bool releaseJumpRequested;

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
        boxCollider = GetComponent<BoxCollider2D>();

        body.gravityScale = 3f;
        body.freezeRotation = false;
        boxCollider.size = colliderSize;
        boxCollider.offset = colliderOffset;
    }

    private void Start()
    {
        // Sets the center of mass half a unit below the origin in local space, replacing the one
        // computed from the collider.
        body.centerOfMass = new Vector2(0, -0.5f);
    }

    private void Update()
    {
        var kb = Keyboard.current;
        if (kb == null) return;

        float tiltLeft = (kb.aKey.isPressed || kb.leftArrowKey.isPressed) ? 1f : 0f;
        float tiltRight = (kb.dKey.isPressed || kb.rightArrowKey.isPressed) ? 1f : 0f;
        // Left keys give +1 and right keys -1, so holding both cancels to zero; positive torque
        // turns counterclockwise.
        tiltInput = tiltLeft - tiltRight;

        if (kb.wKey.isPressed || kb.upArrowKey.isPressed)
        {
            isCharging = true;
            // At the defaults, charge reaches the 20 cap after about 0.67 seconds of holding.
            currentCharge += chargeRate * Time.deltaTime;
            currentCharge = Mathf.Clamp(currentCharge, 0f, maxChargeForce);
        }
        else if (isCharging)
        {
            isCharging = false;
            // The jump itself runs in FixedUpdate; this flag stays set until a physics step
            // consumes or drops it.
            releaseJumpRequested = true;
        }
    }

    private void FixedUpdate()
    {
        Vector2 footPos = transform.position + (-transform.up * (colliderSize.y / 2));
        // The cast starts 0.5 above the foot so ground touching the foot is still hit; the same
        // 0.5 is taken off the hit distance below.
        Vector2 rayOrigin = footPos + (Vector2)transform.up * 0.5f;

        float currentStickLength = stickLength;
        if (isCharging)
        {
            // Charging shortens the stick by up to 60%: with a length of 1.5, a half charge gives
            // 1.05 and a full charge gives 0.6, never under 0.5.
            currentStickLength = Mathf.Max(0.5f, stickLength - (currentCharge / maxChargeForce) * (stickLength * 0.6f));
        }

        // The cast always reaches the full stick length, so ground between the shortened and full
        // length is seen but does not count as grounded.
        RaycastHit2D hit = Physics2D.CircleCast(rayOrigin, footRadius, -transform.up, stickLength + 0.5f, groundLayerMask);
        float distance = hit.distance - 0.5f;
        bool isGrounded = hit.collider != null && distance <= currentStickLength;

        // Maps the 0 to 360 Euler angle to -180 to 180, so 350 degrees reads as -10.
        float currentTilt = Mathf.DeltaAngle(0f, transform.eulerAngles.z);

        if (isGrounded)
        {
            Vector2 contactPoint = footPos - (Vector2)transform.up * distance;

            // 1. ANTI-SINK (Shock Absorption)
            float diff = currentStickLength - distance;
            // diff is how far the ground sits inside the stick: ground at 1.05 with a length of
            // 1.5 gives 0.45 and a push of 0.45 × 400 = 180. Gravity along the stick is cancelled
            // and motion into the ground is removed first.
            if (diff > 0f)
            {
                float gravityProj = Vector2.Dot(Physics2D.gravity * body.gravityScale * body.mass, transform.up);
                if (gravityProj < 0f)
                {
                    body.AddForce(transform.up * -gravityProj, ForceMode2D.Force);
                }

                Vector2 vel = body.linearVelocity;
                float vertVel = Vector2.Dot(vel, transform.up);
                if (vertVel < 0f)
                {
                    vel -= (Vector2)transform.up * vertVel;
                    body.linearVelocity = vel;
                }

                body.AddForce(transform.up * (diff * recoveryPush), ForceMode2D.Force);
            }

            // 2. ANTI-DRIFT (Ground Grip) - Always active underfoot
            if (!releaseJumpRequested)
            {
                float pointVelX = Vector2.Dot(body.GetPointVelocity(contactPoint), transform.right);
                // Over one step, this changes the body's sideways speed at the contact by roughly
                // -pointVelX × stickGrip, removing about 85% of it at the defaults.
                float gripForce = -pointVelX * (body.mass / Time.fixedDeltaTime) * stickGrip;
                body.AddForceAtPosition(transform.right * gripForce, contactPoint, ForceMode2D.Force);
            }

            // 3. CONTROLLED ROTATION
            if (tiltInput != 0f)
            {
                body.AddTorque(tiltInput * tiltAcceleration);
            }
            else
            {
                // Self-levelling torque grows with tilt: 10 degrees at a force of 20 gives -200.
                body.AddTorque(-currentTilt * autoBalanceForce);
            }

            // 4. FINAL ROTATION CAPS (Speed and Angle)
            body.angularVelocity = Mathf.Clamp(body.angularVelocity, -maxGroundedSpeed, maxGroundedSpeed);
            // Beyond ±55 degrees, only rotation further outward is stopped; turning back toward
            // upright is still allowed.
            if (currentTilt > maxGroundedTilt && body.angularVelocity > 0f) body.angularVelocity = 0f;
            if (currentTilt < -maxGroundedTilt && body.angularVelocity < 0f) body.angularVelocity = 0f;

            // 5. EXECUTE JUMP
            if (releaseJumpRequested)
            {
                float forceTotal = baseJumpForce + currentCharge;
                Vector2 vel = body.linearVelocity;
                float vertVel = Vector2.Dot(vel, transform.up);
                // Clearing velocity along the stick first gives the same launch whether the body
                // was rising or sinking. The impulse is 15 plus the charge, so 35 at full charge.
                body.linearVelocity = vel - (Vector2)transform.up * vertVel;
                body.AddForce(transform.up * forceTotal, ForceMode2D.Impulse);
                
                currentCharge = 0f;
                releaseJumpRequested = false;
            }
        }
        else
        {
            // A release that happens while airborne is dropped, not held until landing, and its
            // charge is dropped with it.
            if (releaseJumpRequested) currentCharge = 0f;
            releaseJumpRequested = false;
            if (tiltInput != 0f)
            {
                // In the air, steering uses 70% of the torque, and spin is capped at 250 instead
                // of the grounded cap.
                body.AddTorque(tiltInput * tiltAcceleration * 0.7f);
            }
            body.angularVelocity = Mathf.Clamp(body.angularVelocity, -250f, 250f);
        }
    }

    private void OnDrawGizmos()
    {
        Vector2 footPos = transform.position;
        if (Application.isPlaying)
        {
            footPos = transform.position + (-transform.up * (colliderSize.y / 2));
        }

        Vector2 dir = -transform.up;
        Vector2 end = footPos + dir * stickLength;

        Gizmos.color = Color.green;
        Gizmos.DrawLine(footPos, end);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(end, footRadius);
    }
}
