using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: plays the host's part over the stand-in in stubs/. It registers the scenes as the
/// build settings, loads scene 0, adds a keyboard, then reads one command a line from standard
/// input: scene, seed, press, release, click, select, run, state, quit.
/// </summary>
internal static class Program
{
    private const float FrameSeconds = 1f / 60f;

    private static bool quitRequested;

    private static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Application.quitting += () => quitRequested = true;
        Scenes.Register();
        InputSystem.AddDevice<Keyboard>();
        SceneManager.LoadScene(0);

        string line;
        while (!quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }

            if (words[0] == "quit")
            {
                break;
            }

            Run(words[0], words.Skip(1).ToArray());
        }
    }

    private static void Run(string command, string[] args)
    {
        string name = string.Join(" ", args);
        switch (command)
        {
            case "scene" when args.Length == 1 && int.TryParse(args[0], out int index) && index >= 0 && index < SceneManager.buildSettings.Count:
                SceneManager.LoadScene(index);
                break;
            case "seed" when args.Length == 1 && int.TryParse(args[0], out int seed):
                UnityEngine.Random.InitState(seed);
                break;
            case "press":
            case "release":
                KeyControl key = Key(name);
                if (key == null)
                {
                    Console.WriteLine("unknown key: " + name);
                    break;
                }

                key.isPressed = command == "press";
                break;
            case "click":
                if (!EventSystem.Click(GameObject.Find(name)))
                {
                    Console.WriteLine("no clickable button: " + name);
                }

                break;
            case "select" when args.Length >= 2 && int.TryParse(args[args.Length - 1], out int value):
                string dropdownName = string.Join(" ", args.Take(args.Length - 1));
                TMP_Dropdown dropdown = GameObject.Find(dropdownName)?.GetComponent<TMP_Dropdown>();
                if (dropdown == null)
                {
                    Console.WriteLine("no dropdown: " + dropdownName);
                    break;
                }

                dropdown.value = value;
                break;
            case "run" when args.Length == 1 && int.TryParse(args[0], out int frames) && frames >= 0:
                for (int i = 0; i < frames; i++)
                {
                    Engine.Step(FrameSeconds);
                }

                break;
            case "state":
                PrintState();
                break;
            default:
                Console.WriteLine("unknown command or argument: " + (command + " " + name).Trim());
                break;
        }
    }

    private static KeyControl Key(string name)
    {
        Keyboard keyboard = Keyboard.current;
        switch (name)
        {
            case "w": return keyboard.wKey;
            case "a": return keyboard.aKey;
            case "d": return keyboard.dKey;
            case "left": return keyboard.leftArrowKey;
            case "right": return keyboard.rightArrowKey;
            case "up": return keyboard.upArrowKey;
            default: return null;
        }
    }

    /// <summary>What the screen would show now, a line each.</summary>
    private static void PrintState()
    {
        Console.WriteLine($"time {F(Time.time)} timeScale {F(Time.timeScale)}");
        Camera camera = Camera.main;
        Console.WriteLine("camera y " + (camera == null ? "none" : F(camera.transform.position.y)));
        Image[] images = UnityEngine.Object.FindObjectsByType<Image>(FindObjectsSortMode.None);
        foreach (TestPlayerHealth2D player in UnityEngine.Object.FindObjectsByType<TestPlayerHealth2D>(FindObjectsSortMode.None))
        {
            Transform body = player.transform;
            string hearts = string.Join(", ", images.Where(i => i.name.StartsWith(player.name + " Heart ")).Select(i => Name(i.sprite)));
            bool knockedOut = player.TryGetComponent(out PogoJSPhysics pogo)
                && (bool)typeof(PogoJSPhysics).GetField("isKnockedOut", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pogo);
            Console.WriteLine($"{player.name} at ({F(body.position.x)}, {F(body.position.y)}) angle {F(body.eulerAngles.z)} health {player.CurrentHealth}"
                + $" hearts [{hearts}]" + (knockedOut ? " knocked out" : " not knocked out"));
        }

        Console.WriteLine($"one-way platforms {Count<OneWayPlatform2D>()}, crumbling platforms {Count<CrumblingPlatform2D>()}, saws {Count<SawHazard2D>()},"
            + $" wall shooters {Count<WallShooter2D>()}, projectiles {Count<PushProjectile2D>()}");
        Console.WriteLine("start menu " + (UnityEngine.Object.FindObjectsByType<StartMenuUI>(FindObjectsSortMode.None).Any(m => m.GetComponent<Canvas>()?.enabled == true) ? "shown" : "hidden"));
        GameObject winner = GameObject.Find("Winner");
        Console.WriteLine("game over panel " + (GameObject.Find("GameOverPanel") == null ? "hidden" : "shown, winner " + Name(winner?.GetComponent<Image>().sprite)));
        GameObject music = GameObject.Find("BackgroundMusic");
        if (music != null)
        {
            Console.WriteLine("background music " + (music.GetComponent<AudioSource>().isPlaying ? "playing" : "stopped"));
        }

        foreach (Text text in UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
        {
            Console.WriteLine($"text {text.name}: {text.text}");
        }

        foreach (TextMeshProUGUI text in UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None))
        {
            Console.WriteLine($"text {text.name}: {text.text}");
        }

        Console.WriteLine("clips played: " + string.Join(", ", AudioSource.played.Select(c => c.name)));
        AudioSource.played.Clear();
    }

    private static int Count<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Length;
    }

    private static string Name(UnityEngine.Object art)
    {
        return art == null ? "none" : art.name;
    }

    private static string F(float value)
    {
        return value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
