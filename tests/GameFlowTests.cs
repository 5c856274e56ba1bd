/*
 * Loads a scene through Play, advances simulated time with Play.Run and presses buttons with
 * Play.Click. It then checks Time.timeScale, which named objects can be found, the sprite names on
 * Images, and UI text. Each test starts from its own scene load or Play.StartGame, so no state
 * carries over between tests except static events.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Xunit;

/// <summary>Start menu, health and hearts, game over, and the dropdown sample.</summary>
public class GameFlowTests
{
    [Fact]
    public void StartMenuPausesTheGameUntilStartIsClicked()
    {
        Play.Load(0);
        // Scene 0 opens on the start menu with timeScale at 0, so a second of run time must leave
        // player 1 where it was and the camera at y 0.
        Vector3 before = GameObject.Find("Player 1").transform.position;
        Play.Run(1f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(before, GameObject.Find("Player 1").transform.position);
        Assert.Equal(0f, Camera.main.transform.position.y);
        Assert.NotNull(Play.Find<InputSystemUIInputModule>("EventSystem"));
        Assert.Equal("LegacyRuntime.ttf", Play.Find<Text>("Text").font.name);

        Play.Click("Start");
        Play.Run(1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("StartMenu"));
        Assert.True(Camera.main.transform.position.y > 0.4f);
    }

    [Fact]
    public void DamageEmptiesHeartsAndAtZeroTheOtherPlayerWins()
    {
        Play.StartGame();
        var health = Play.Find<TestPlayerHealth2D>("Player 2");
        health.TakeDamage(1);
        // Starting from 3, one point of damage leaves 2, and the last heart empties first: full,
        // full, empty.
        Assert.Equal(new[] { "heart full", "heart full", "heart empty" }, Hearts("Player 2"));
        Assert.Null(GameObject.Find("GameOverPanel"));

        health.TakeDamage(2);
        Assert.Equal(new[] { "heart empty", "heart empty", "heart empty" }, Hearts("Player 2"));
        Assert.Equal("player 1 wins", Play.Find<Image>("Winner").sprite.name);
    }

    [Fact]
    public void DamageAtZeroHealthIsIgnoredAndTheGameEndsOnce()
    {
        Play.StartGame();
        var health = Play.Find<TestPlayerHealth2D>("Player 1");
        int changes = 0;
        health.OnHealthChanged += () => changes++;
        // The 5 damage takes health from 3 to -2 in a single change, so health is not clamped at
        // zero. The next hit is ignored: changes stays at 1 and health stays at -2.
        health.TakeDamage(5);
        health.TakeDamage(1);
        Assert.Equal(1, changes);
        Assert.Equal(-2, health.CurrentHealth);
        Assert.Equal("player 2 wins", Play.Find<Image>("Winner").sprite.name);
    }

    [Fact]
    public void WinnerIdOtherThanOneOrTwoKeepsTheWinnerSprite()
    {
        Play.StartGame();
        var gameOver = Play.Find<GameOverManager>("GameOverManager");
        gameOver.ShowGameOver(1);
        // ShowGameOver(3) matches neither player, so the sprite from ShowGameOver(1) stays.
        gameOver.ShowGameOver(3);
        Assert.Equal("player 1 wins", Play.Find<Image>("Winner").sprite.name);
    }

    [Fact]
    public void GameOverFreezesAndStopsMusicRestartReloadsAndQuitEndsTheProgram()
    {
        Play.StartGame();
        Play.Find<TestPlayerHealth2D>("Player 1").TakeDamage(3);
        Assert.NotNull(GameObject.Find("GameOverPanel"));
        Assert.Equal("player 2 wins", Play.Find<Image>("Winner").sprite.name);
        Assert.False(Play.Find<AudioSource>("BackgroundMusic").isPlaying);
        Assert.Equal(0f, Time.timeScale);

        Play.Click("Restart");
        // Restart reloads the scene: health is back to 3, the music plays and the start menu shows
        // again.
        Assert.Null(GameObject.Find("GameOverPanel"));
        Assert.Equal(3, Play.Find<TestPlayerHealth2D>("Player 1").CurrentHealth);
        Assert.True(Play.Find<AudioSource>("BackgroundMusic").isPlaying);
        Assert.NotNull(GameObject.Find("StartMenu"));

        Play.Click("Start");
        Play.Find<TestPlayerHealth2D>("Player 2").TakeDamage(3);
        bool quit = false;
        System.Action onQuit = () => quit = true;
        // Application.quitting is a static event, so the handler is removed right after the click
        // to keep it from firing in later tests.
        Application.quitting += onQuit;
        Play.Click("Quit");
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAsksForASelection()
    {
        Play.Load(2);
        Play.Click("Button");
        Assert.Equal("Error: Please make a selection", Play.Find<TextMeshProUGUI>("Text").text);

        // With both dropdowns set, the message lists the two values as "1 - 2" on a second line.
        Play.Find<TMP_Dropdown>("Dropdown").value = 1;
        Play.Find<TMP_Dropdown>("Dropdown With Placeholder").value = 2;
        Play.Click("Button");
        Assert.Equal("Selected values:\n1 - 2", Play.Find<TextMeshProUGUI>("Text").text);
    }

    private static string[] Hearts(string player)
    {
        // Reads the sprite names of "<player> Heart 1" to "Heart 3" in that order.
        return new[] { 1, 2, 3 }.Select(i => Play.Find<Image>(player + " Heart " + i).sprite.name).ToArray();
    }
}
