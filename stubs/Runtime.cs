// Stand-in for the rest of UnityEngine the scripts call: Time, Debug, Application, the script
// attributes, Gizmos, Camera, sprites, fonts, audio and SceneManager. There is no renderer and no
// sound device: art is blank named objects, and AudioSource only records what it was asked to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; } = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;

        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    /// <summary>Gizmos draw in the editor only: here they do nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    /// <summary>Always orthographic, as the game's camera is.</summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.Live<Camera>())
                {
                    if (camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            Vector3 at = transform.position;
            return new Vector3(
                at.x + ((viewport.x - 0.5f) * 2f * orthographicSize * aspect),
                at.y + ((viewport.y - 0.5f) * 2f * orthographicSize),
                at.z + viewport.z);
        }
    }

    /// <summary>Art is blank: a sprite is a named placeholder (the constructor is the stand-in's own).</summary>
    public sealed class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A named placeholder for a sound (the constructor is the stand-in's own).</summary>
    public sealed class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A named placeholder for a font (the constructor is the stand-in's own).</summary>
    public sealed class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtins.TryGetValue(path, out Object resource))
            {
                resource = builtins[path] = (Object)Activator.CreateInstance(typeof(T), path);
            }

            return (T)resource;
        }
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>The stand-in's own: every clip any source was asked to play, for the host to print.</summary>
        public static readonly List<AudioClip> played = new List<AudioClip>();

        public AudioClip clip;
        public bool playOnAwake = true;
        public float pitch = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            Record(clip);
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            Record(clip);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            Record(clip);
        }

        private static void Record(AudioClip clip)
        {
            if (clip != null)
            {
                played.Add(clip);
            }
        }

        private void Awake()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The stand-in's own: the build settings, a builder a scene, which the host registers.</summary>
        public static readonly List<Action> buildSettings = new List<Action>();
        private static Scene activeScene;

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        /// <summary>
        /// Destroys the scene that is there, runs the scene's builder with Awake and OnEnable held
        /// back until it has set the serialized fields, then calls them.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.Clear();
            activeScene = new Scene { buildIndex = sceneBuildIndex };
            Engine.hold++;
            try
            {
                buildSettings[sceneBuildIndex]();
            }
            finally
            {
                Engine.hold--;
            }

            Engine.Wake(Engine.components.ToArray());
        }
    }
}
