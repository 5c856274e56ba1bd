/*
 * Scrolls the camera upward at a constant rate and moves both side walls by the same offset, so
 * they stay level with the view. It also keeps the ceiling object pinned just above the top edge
 * of what the camera sees. Start caches the Camera before the first ceiling placement, and Update
 * re-places the ceiling after each move so it follows the new view.
 */
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    [Header("Movement settings")]
    [Tooltip("Speed of moving camera up")]
    public float scrollSpeed = 0.5f;
    [Header("Walls")]
    public GameObject leftWall;
    public GameObject rightWall;
    public GameObject ceiling; 
    [SerializeField] private float ceilingPadding = 0.5f;
    
    private Camera trackedCamera;

    void Start()
    {
        trackedCamera = GetComponent<Camera>();
        PositionCeilingAboveView();
    }

    void Update() 
    {
        Vector3 movement = Vector3.up * scrollSpeed * Time.deltaTime;

        transform.Translate(movement);

        leftWall.transform.Translate(movement);
        rightWall.transform.Translate(movement);
        PositionCeilingAboveView();
    }

    private void PositionCeilingAboveView()
    {
        if (trackedCamera == null || ceiling == null)
        {
            return;
        }

        // Viewport point (0.5, 1) is the top-centre of the view, so this is the world y of the
        // visible top edge, raised by the padding.
        float viewTop = trackedCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, 0f)).y + ceilingPadding;
        Vector3 ceilingPosition = ceiling.transform.position;

        if (ceiling.TryGetComponent(out BoxCollider2D ceilingCollider))
        {
            // Gives the collider's bottom edge relative to the pivot as the scaled offset minus
            // half the scaled height. For example, offset.y 0, size.y 1 and scale.y 2 give -1, so
            // the pivot goes to viewTop + 1 and the bottom edge sits exactly at viewTop.
            float colliderBottomOffset = ceilingCollider.offset.y * ceiling.transform.lossyScale.y
                - ceilingCollider.size.y * Mathf.Abs(ceiling.transform.lossyScale.y) * 0.5f;
            ceilingPosition.y = viewTop - colliderBottomOffset;
        }
        else
        {
            ceilingPosition.y = viewTop;
        }

        ceiling.transform.position = ceilingPosition;
    }
}
