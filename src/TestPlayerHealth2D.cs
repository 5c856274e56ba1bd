/*
 * Tracks integer health for a player. Once damage brings health to zero or below, it reports the
 * other player as winner through a GameOverManager. Damage taken at zero or below is ignored, so
 * the game-over path runs only once.
 */
using UnityEngine;
using UnityEngine.Events;

public sealed class TestPlayerHealth2D : MonoBehaviour, IDamageReceiver2D
{
    [SerializeField] private int maxHealth = 3;
    [SerializeField] private int currentHealth = 3;

    [Header("Player Identity")]
    [Tooltip("Укажи 1 для первого игрока и 2 для второго")]
    [SerializeField] private int playerID = 1;

    public UnityAction OnHealthChanged;

    public int CurrentHealth => currentHealth;
    public int MaxHealth => maxHealth;

    public void TakeDamage(int amount)
    {
        // Если здоровье уже 0, никакого урона не берем
        if (currentHealth <= 0) return;
        
        currentHealth -= amount;
        // Listeners are told after every hit, including the lethal one.
        OnHealthChanged?.Invoke();
        
        if (currentHealth <= 0)
        {
            EndGame();
        }
    }

    public void ReceiveDamage(DamageHit2D hit)
    {
        TakeDamage(hit.Amount);
    }

    private void EndGame()
    {
        Debug.Log("Game Over! " + gameObject.name + " lost.");

        // Any playerID other than 1 makes player 1 the winner.
        int winner = (playerID == 1) ? 2 : 1;
        GameOverManager gameOverManager = Object.FindAnyObjectByType<GameOverManager>();
        if (gameOverManager != null)
        {
            gameOverManager.ShowGameOver(winner);
        }
        else
        {
            Debug.LogError("GameOverManager не найден на сцене!");
            Time.timeScale = 0; // Останавливаем время если что-то пошло не так
        }
    }
}
