/*
 * Pauses the game and shows a start menu when enabled, then resumes time and hides the menu when
 * its button is pressed. Missing references are filled from its own object and children. If the
 * scene has no EventSystem, one is created with an Input System UI module so the button can
 * receive clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// The very low order makes its callbacks run ahead of default-order scripts.
/// </summary>
[DefaultExecutionOrder(-10000)]
public sealed class StartMenuUI : MonoBehaviour
{
    [SerializeField] private GameObject menuRoot;
    [SerializeField] private Canvas menuCanvas;
    [SerializeField] private Button startButton;
    [SerializeField] private Text startButtonLabel;
    [SerializeField] private bool pauseGameUntilStarted = true;

    private void OnEnable()
    {
        ResolveReferences();

        if (pauseGameUntilStarted)
        {
            Time.timeScale = 0f;
        }

        if (menuRoot != null)
        {
            menuRoot.SetActive(true);
        }

        if (startButton != null)
        {
            // Paired with the removal in OnDisable, so re-enabling does not add StartGame a second
            // time.
            startButton.onClick.AddListener(StartGame);
        }

        EnsureEventSystem();
    }

    private void OnDisable()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveListener(StartGame);
        }
    }

    private void OnDestroy()
    {
        // Restores normal time, so destroying the menu doesn't leave the game frozen.
        Time.timeScale = 1f;
    }

    private void StartGame()
    {
        Time.timeScale = 1f;

        if (menuRoot != null)
        {
            // When menuRoot is this object, hiding it also disables this component, which runs
            // OnDisable and unhooks the button.
            menuRoot.SetActive(false);
            return;
        }

        if (menuCanvas != null)
        {
            menuCanvas.enabled = false;
        }
    }

    private void ResolveReferences()
    {
        if (menuRoot == null)
        {
            menuRoot = gameObject;
        }

        if (menuCanvas == null)
        {
            menuCanvas = GetComponentInChildren<Canvas>(true);
        }

        if (startButton == null)
        {
            startButton = GetComponentInChildren<Button>(true);
        }

        if (startButtonLabel == null)
        {
            startButtonLabel = GetComponentInChildren<Text>(true);
        }

        if (startButtonLabel != null && startButtonLabel.font == null)
        {
            // A label without a font gets Unity's built-in legacy font so its text can render.
            startButtonLabel.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }
    }

    private static void EnsureEventSystem()
    {
        if (Object.FindFirstObjectByType<EventSystem>() != null)
        {
            return;
        }

        var eventSystemObject = new GameObject("EventSystem");
        eventSystemObject.AddComponent<EventSystem>();
        eventSystemObject.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
    }
}
