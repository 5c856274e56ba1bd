using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in is one engine for the whole process, as Unity is: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the start's scenes and drives the frame loop, keys and clicks as the start does.</summary>
internal static class Play
{
    static Play()
    {
        Scenes.Register();
        InputSystem.AddDevice<Keyboard>();
    }

    public static Keyboard Keys => Keyboard.current;

    public static void Load(int scene, int seed = 5)
    {
        Keys.wKey.isPressed = Keys.aKey.isPressed = Keys.dKey.isPressed = false;
        Keys.upArrowKey.isPressed = Keys.leftArrowKey.isPressed = Keys.rightArrowKey.isPressed = false;
        Time.timeScale = 1f;
        Random.InitState(seed);
        SceneManager.LoadScene(scene);
        AudioSource.played.Clear();
    }

    /// <summary>Scene 0 with Start clicked, one frame on.</summary>
    public static void StartGame(int seed = 5)
    {
        Load(0, seed);
        Click("Start");
        Run(0f);
    }

    public static void Run(float seconds)
    {
        for (int frame = 0; frame < Mathf.Max(1f, seconds * 60f); frame++)
        {
            Engine.Step(1f / 60f);
        }
    }

    /// <summary>
    /// Frames, up to ten, until the body spins: a key or a tilt acts on the first physics step
    /// after it, and which frame has that step depends on the step timing.
    /// </summary>
    public static void RunUntilSpinning(Rigidbody2D body)
    {
        for (int frame = 0; frame < 10 && body.angularVelocity == 0f; frame++)
        {
            Run(0f);
        }
    }

    public static void Click(string name)
    {
        Assert.True(EventSystem.Click(GameObject.Find(name)), "clicked " + name);
    }

    public static T Find<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    public static T[] All<T>() where T : Object
    {
        return Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    }

    public static bool Played(string clip)
    {
        return AudioSource.played.Any(c => c.name == clip);
    }

    /// <summary>The tilt shown on screen, in degrees between -180 and 180 (positive leans left).</summary>
    public static float Tilt(string name)
    {
        return Mathf.DeltaAngle(0f, GameObject.Find(name).transform.eulerAngles.z);
    }
}
