/*
 * A one-way platform that shakes and then destroys itself once something on the trigger layers
 * lands on it. Configure sets the box collider and platform effector to the serialized size and
 * one-way settings, and moves the object onto LevelGeometry when that layer exists. It also fills
 * an empty trigger mask with the Player layer, and it runs on Reset, Start and every inspector
 * edit. Crumbling starts either from a physics contact from above or from an outside
 * TryCrumbleFromLanding call, and the isCrumbling flag stops either route from starting a second
 * coroutine.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(PlatformEffector2D))]
public sealed class CrumblingPlatform2D : MonoBehaviour
{
    private const string LevelGeometryLayer = "LevelGeometry";

    [Header("Crumble")]
    [SerializeField] private LayerMask triggerLayerMask;

    [SerializeField] private Vector2 size = new Vector2(3f, 0.35f);
    [SerializeField] private float crumbleDelay = 0.7f;
    [SerializeField] private Color crumbledColor = new Color(0.55f, 0.55f, 0.55f, 1f);
    [SerializeField] private float shakeIntensity = 0.04f;

    /// <summary>
    /// Set when the coroutine starts and never cleared, because the object is destroyed at the end
    /// of it.
    /// </summary>
    private bool isCrumbling;

    private void Reset()
    {
        Configure();
    }

    private void Start()
    {
        Configure();
    }

    private void OnValidate()
    {
        // Keeps the collider size positive, and treats a negative delay or shake as zero.
        size.x = Mathf.Max(0.01f, size.x);
        size.y = Mathf.Max(0.01f, size.y);
        crumbleDelay = Mathf.Max(0f, crumbleDelay);
        shakeIntensity = Mathf.Max(0f, shakeIntensity);
        Configure();
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (isCrumbling)
        {
            return;
        }

        // Layer bit test: layer 8 becomes 256, and if that bit is not set in the mask the contact
        // is ignored.
        if (((1 << collision.gameObject.layer) & triggerLayerMask.value) == 0)
        {
            return;
        }

        // Compares pivot heights, so only a body whose centre is above the platform's centre
        // triggers the crumble; one passing up from below does not.
        if (collision.transform.position.y > transform.position.y)
        {
            StartCoroutine(Crumble());
        }
    }

    /// <summary>
    /// No height check is made here, so the caller decides that the object really landed on top.
    /// </summary>
    public void TryCrumbleFromLanding(GameObject landingObject)
    {
        if (isCrumbling || landingObject == null)
        {
            return;
        }

        if (((1 << landingObject.layer) & triggerLayerMask.value) == 0)
        {
            return;
        }

        StartCoroutine(Crumble());
    }

    private IEnumerator Crumble()
    {
        isCrumbling = true;

        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.color = crumbledColor;
        }

        // Captured once so each frame's shake is an offset from the resting position rather than
        // adding up frame after frame.
        Vector3 originalLocalPos = transform.localPosition;
        float elapsed = 0f;

        // With crumbleDelay 0 the loop body never runs, and the platform is destroyed in the same
        // frame the coroutine starts.
        while (elapsed < crumbleDelay)
        {
            if (shakeIntensity > 0f)
            {
                transform.localPosition = originalLocalPos + (Vector3)Random.insideUnitCircle * shakeIntensity;
            }
            elapsed += Time.deltaTime;
            yield return null;
        }

        Destroy(gameObject);
    }

    private void Configure()
    {
        BoxCollider2D platformCollider = GetComponent<BoxCollider2D>();
        platformCollider.size = size;
        platformCollider.offset = Vector2.zero;
        platformCollider.isTrigger = false;
        platformCollider.usedByEffector = true;

        PlatformEffector2D effector = GetComponent<PlatformEffector2D>();
        effector.useOneWay = true;
        effector.useOneWayGrouping = false;
        // An arc of 180 degrees with no rotation makes only the upper half-circle solid, so bodies
        // pass through from below and from the sides.
        effector.surfaceArc = 180f;
        effector.rotationalOffset = 0f;
        effector.useSideFriction = false;
        effector.useSideBounce = false;

        int geometryLayer = LayerMask.NameToLayer(LevelGeometryLayer);
        if (geometryLayer >= 0)
        {
            gameObject.layer = geometryLayer;
        }

        int playerLayer = LayerMask.NameToLayer("Player");
        // Fills only an empty mask, so a mask set in the inspector is kept.
        if (triggerLayerMask.value == 0 && playerLayer >= 0)
        {
            triggerLayerMask = 1 << playerLayer;
        }
    }

    private void OnDrawGizmos()
    {
        Vector2 half = size * 0.5f;
        Vector3 a = transform.TransformPoint(new Vector3(-half.x, -half.y, 0f));
        Vector3 b = transform.TransformPoint(new Vector3(-half.x, half.y, 0f));
        Vector3 c = transform.TransformPoint(new Vector3(half.x, half.y, 0f));
        Vector3 d = transform.TransformPoint(new Vector3(half.x, -half.y, 0f));

        Gizmos.color = new Color(0.9f, 0.6f, 0.1f, 0.35f);
        Gizmos.DrawLine(a, b);
        Gizmos.DrawLine(b, c);
        Gizmos.DrawLine(c, d);
        Gizmos.DrawLine(d, a);

        // Redraws the top edge (b to c) opaque to mark the side that can be stood on.
        Gizmos.color = new Color(1f, 0.7f, 0.15f, 1f);
        Gizmos.DrawLine(b, c);
    }
}
