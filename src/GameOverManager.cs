/*
 * Shows the end-of-match panel with the winner's art, stops a "BackgroundMusic" object's
 * AudioSource if one exists, and freezes the game by setting timeScale to 0. RestartGame resets
 * timeScale to 1 before it reloads the active scene, because timeScale is global and would
 * otherwise leave the reloaded scene frozen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverManager : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private Image winnerImage;

    [Header("Winner Arts")]
    [SerializeField] private Sprite player1WinSprite;
    [SerializeField] private Sprite player2WinSprite;

    private void Start()
    {
        if (gameOverPanel != null)
        {
             gameOverPanel.SetActive(false);
        }
    }

    public void ShowGameOver(int winnerID)
    {
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
        }

        // Any ID other than 1 or 2 leaves the current sprite unchanged.
        if (winnerID == 1)
        {
            winnerImage.sprite = player1WinSprite;
        }
        else if (winnerID == 2)
        {
            winnerImage.sprite = player2WinSprite;
        }

        GameObject music = GameObject.Find("BackgroundMusic");
        if (music != null && music.TryGetComponent(out AudioSource musicSource))
        {
             musicSource.Stop();
        }

        Time.timeScale = 0f;
    }

    public void RestartGame()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void QuitGame()
    {
        Debug.Log("Игрок вышел из игры!");
        Application.Quit();
    }
}
