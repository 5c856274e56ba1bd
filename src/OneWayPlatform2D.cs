/*
 * Sets up a one-way platform that stays in place. Configure sizes the required box collider to the
 * serialized size, hands it to the platform effector with one-way settings, and moves the object
 * onto LevelGeometry when that layer exists. It runs on Reset, Start and every inspector edit, so
 * the collider in the editor matches the one at runtime. The gizmo draws the collider outline with
 * the top edge emphasised.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(PlatformEffector2D))]
public sealed class OneWayPlatform2D : MonoBehaviour
{
    private const string LevelGeometryLayer = "LevelGeometry";

    [SerializeField] private Vector2 size = new Vector2(3f, 0.35f);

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
        // Keeps both dimensions positive so the collider never becomes zero or negative in size.
        size.x = Mathf.Max(0.01f, size.x);
        size.y = Mathf.Max(0.01f, size.y);
        Configure();
    }

    private void Configure()
    {
        BoxCollider2D platformCollider = GetComponent<BoxCollider2D>();
        platformCollider.size = size;
        platformCollider.offset = Vector2.zero;
        platformCollider.isTrigger = false;
        // The effector only acts on colliders marked as used by an effector, so without this the
        // platform would be solid from every side.
        platformCollider.usedByEffector = true;

        PlatformEffector2D effector = GetComponent<PlatformEffector2D>();
        effector.useOneWay = true;
        effector.useOneWayGrouping = false;
        // An arc of 180 degrees with no rotation makes only the upper half solid, so bodies can
        // jump up through the platform and land on it.
        effector.surfaceArc = 180f;
        effector.rotationalOffset = 0f;
        effector.useSideFriction = false;
        effector.useSideBounce = false;

        int geometryLayer = LayerMask.NameToLayer(LevelGeometryLayer);
        if (geometryLayer >= 0)
        {
            gameObject.layer = geometryLayer;
        }
    }

    private void OnDrawGizmos()
    {
        Vector2 half = size * 0.5f;
        Vector3 a = transform.TransformPoint(new Vector3(-half.x, -half.y, 0f));
        Vector3 b = transform.TransformPoint(new Vector3(-half.x, half.y, 0f));
        Vector3 c = transform.TransformPoint(new Vector3(half.x, half.y, 0f));
        Vector3 d = transform.TransformPoint(new Vector3(half.x, -half.y, 0f));

        Gizmos.color = new Color(0.1f, 0.85f, 0.45f, 0.35f);
        Gizmos.DrawLine(a, b);
        Gizmos.DrawLine(b, c);
        Gizmos.DrawLine(c, d);
        Gizmos.DrawLine(d, a);

        // Redraws the top edge opaque to show which side is solid.
        Gizmos.color = new Color(0.1f, 1f, 0.55f, 1f);
        Gizmos.DrawLine(b, c);
    }
}
