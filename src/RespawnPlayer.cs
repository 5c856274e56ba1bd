/*
 * Checks each frame whether its object has dropped more than two units below the camera's bottom
 * edge and, if so, respawns it. A respawn plays a fall sound and costs one health point. Unless
 * that hit kills the player, it then teleports the player through PogoJSPhysics to a spot above a
 * tagged platform. Platforms are tried by vertical distance from the camera, and the first spawn
 * point with no other PogoJSPhysics object within the safety radius wins. Components are looked up
 * once in Start and reused.
 */
using UnityEngine;
using System.Linq;

public class RespawnPlayer : MonoBehaviour
{
    [Header("Respawn Settings")]
    [Tooltip("How high above the platform the player appears. Keep at 2.5+ to avoid stick sticking.")]
    [SerializeField] private float respawnHeightOffset = 2.5f;
    
    [Tooltip("Distance to check for other players to avoid spawning on top of each other.")]
    [SerializeField] private float safetyRadius = 1.5f;

    private Camera mainCamera;
    private PogoJSPhysics pogoPhysics;
    private TestPlayerHealth2D playerHealth;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip fallClip;
    [Range(0f, 2f)]
    [SerializeField] private float fallVolume = 1f;

    void Start()
    {
        mainCamera = Camera.main;
        pogoPhysics = GetComponent<PogoJSPhysics>();
        playerHealth = GetComponent<TestPlayerHealth2D>();
        
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        if (mainCamera == null || pogoPhysics == null) return;
        // Without this stop, a dead player left below the screen would replay the fall sound every
        // frame.
        if (playerHealth != null && playerHealth.CurrentHealth <= 0) return; // already dead, no more respawns

        // Check if player fell below screen bottom
        float bottomEdge = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, 0)).y;
        // The 2-unit margin means the object's origin must sit that far below the visible bottom
        // before a respawn fires.
        if (transform.position.y < bottomEdge - 2f)
        {
            Respawn();
        }
    }

    public void Respawn()
    {
        // Play Fall Sound
        if (audioSource != null && fallClip != null)
        {
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.PlayOneShot(fallClip, fallVolume);
        }

        // Damage player
        if (playerHealth != null)
        {
            playerHealth.TakeDamage(1);
            // Returning here leaves a killed player where it fell instead of teleporting it.
            if (playerHealth.CurrentHealth <= 0) return; // dead, no respawn needed
        }

        GameObject[] platforms = GameObject.FindGameObjectsWithTag("OneWayPlatform");
        Vector3 targetPos = Vector3.zero;
        bool foundSafe = false;

        if (platforms.Length > 0)
        {
            float centerY = mainCamera.transform.position.y;
            
            // Sort platforms - start with those near screen center
            var orderedPlatforms = platforms.OrderBy(p => Mathf.Abs(p.transform.position.y - centerY)).ToList();

            // Try to find a platform that is not occupied by other players
            foreach (var platform in orderedPlatforms)
            {
                Vector3 spawnPos = platform.transform.position + new Vector3(0f, respawnHeightOffset, 0f);
                if (IsPosSafe(spawnPos))
                {
                    targetPos = spawnPos;
                    foundSafe = true;
                    break;
                }
            }

            // If all are occupied, just pick the nearest one
            if (!foundSafe)
            {
                // This is the platform nearest the camera's center, even though another player may
                // already stand there.
                targetPos = orderedPlatforms[0].transform.position + new Vector3(0f, respawnHeightOffset, 0f);
            }
        }
        else
        {
            // Fallback: spawn in the center of the visible area
            targetPos = new Vector3(mainCamera.transform.position.x, mainCamera.transform.position.y, 0f);
        }

        pogoPhysics.Teleport(targetPos);
    }

    private bool IsPosSafe(Vector3 targetPos)
    {
        // Distance is measured in 2D, so z differences are ignored. The own object is skipped, so
        // the respawning player never blocks itself.
        foreach (var player in Object.FindObjectsByType<PogoJSPhysics>(FindObjectsSortMode.None))
        {
            if (player.gameObject == gameObject) continue;
            
            if (Vector2.Distance(targetPos, player.transform.position) < safetyRadius)
            {
                return false;
            }
        }
        return true;
    }
}
