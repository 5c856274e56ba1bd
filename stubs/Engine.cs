// Stand-in for Unity's player loop, scene loading and coroutines. Engine is the stand-in's own:
// Unity runs its loop itself, here the host calls Engine.Step once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        /// <summary>While above 0, Awake and OnEnable are held back (a scene or a clone being set up).</summary>
        internal static int hold;
        private static readonly List<Object> doomed = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();
        private static double fixedAccumulator;
        internal static int frame;

        /// <summary>
        /// One frame of the given seconds: Start where due, FixedUpdate and the physics step once per
        /// fixedDeltaTime of scaled time, Update, coroutines, then the frame's destroys.
        /// </summary>
        public static void Step(float seconds)
        {
            frame++;
            float frameTime = Time.time + (seconds * Time.timeScale);
            float frameDelta = seconds * Time.timeScale;
            fixedAccumulator += frameDelta;
            RunStarts();
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.time = frameTime - (float)Math.Max(0.0, fixedAccumulator);
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
            }

            Time.time = frameTime;
            Time.deltaTime = frameDelta;
            RunStarts();
            Send("Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.IsDue)
                {
                    coroutine.MoveNext();
                }
            }

            foreach (Object obj in doomed.ToArray())
            {
                DestroyNow(obj);
            }

            doomed.Clear();
        }

        internal static IEnumerable<T> Live<T>()
        {
            return components.OfType<T>().Where(c => ((Component)(object)c).IsLive);
        }

        internal static void QueueDestroy(Object obj)
        {
            doomed.Add(obj);
        }

        /// <summary>Destroys every object there is, at once, as loading a scene does.</summary>
        internal static void Clear()
        {
            foreach (GameObject root in objects.Where(o => o.transform.parent is null).ToArray())
            {
                DestroyNow(root);
            }

            doomed.Clear();
            coroutines.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }

            var gameObject = obj as GameObject;
            List<Component> dying = gameObject is null
                ? new List<Component> { (Component)obj }
                : gameObject.GetComponentsInTree().ToList();
            foreach (Behaviour behaviour in dying.OfType<Behaviour>())
            {
                Disable(behaviour);
            }

            foreach (Behaviour behaviour in dying.OfType<Behaviour>().Where(b => b.awoken))
            {
                Call(behaviour, "OnDestroy");
            }

            foreach (Component component in dying)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                components.Remove(component);
            }

            if (gameObject != null)
            {
                gameObject.transform.SetParent(null, true);
                foreach (GameObject dead in dying.Select(c => c.gameObject).Distinct())
                {
                    dead.destroyed = true;
                    objects.Remove(dead);
                }
            }

            coroutines.RemoveAll(c => c.owner.destroyed);
        }

        internal static IEnumerable<Component> GetComponentsInTree(this GameObject gameObject)
        {
            return gameObject.components.ToArray().Concat(gameObject.transform.children.ToArray().SelectMany(c => c.gameObject.GetComponentsInTree()));
        }

        internal static void ActivityChanged(GameObject gameObject, bool active)
        {
            if (active)
            {
                Wake(gameObject);
                return;
            }

            foreach (Behaviour behaviour in gameObject.GetComponentsInTree().OfType<Behaviour>())
            {
                Disable(behaviour);
            }

            coroutines.RemoveAll(c => !c.owner.gameObject.activeInHierarchy);
        }

        internal static void Wake(GameObject gameObject)
        {
            Wake(gameObject.GetComponentsInTree());
        }

        /// <summary>Awake, then OnEnable where enabled, for each behaviour on an active object, in execution order.</summary>
        internal static void Wake(IEnumerable<Component> candidates)
        {
            if (hold > 0)
            {
                return;
            }

            foreach (Behaviour behaviour in Ordered(candidates.OfType<Behaviour>()))
            {
                if (behaviour.destroyed || !behaviour.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }

                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Enable(behaviour);
                }
            }
        }

        internal static void Wake(Component component)
        {
            Wake(new[] { component });
        }

        internal static void Enable(Behaviour behaviour)
        {
            if (!behaviour.enableSent)
            {
                behaviour.enableSent = true;
                Call(behaviour, "OnEnable");
            }
        }

        internal static void Disable(Behaviour behaviour)
        {
            if (behaviour.enableSent)
            {
                behaviour.enableSent = false;
                Call(behaviour, "OnDisable");
            }
        }

        private static Behaviour[] Ordered(IEnumerable<Behaviour> behaviours)
        {
            return behaviours.OrderBy(b => ExecutionOrder(b.GetType())).ToArray();
        }

        private static int ExecutionOrder(Type type)
        {
            if (!executionOrders.TryGetValue(type, out int order))
            {
                order = executionOrders[type] = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            }

            return order;
        }

        /// <summary>Start runs once, before the object's first FixedUpdate or Update.</summary>
        private static void RunStarts()
        {
            Behaviour[] due;
            while ((due = Ordered(Live<Behaviour>().Where(b => b.awoken && !b.started))).Length > 0)
            {
                foreach (Behaviour behaviour in due)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
        }

        private static void Send(string message)
        {
            foreach (Behaviour behaviour in Ordered(Live<Behaviour>().Where(b => b.started)))
            {
                if (behaviour.IsLive)
                {
                    Call(behaviour, message);
                }
            }
        }

        /// <summary>Calls a message by reflection, as Unity does; an exception is logged and the loop goes on.</summary>
        internal static void Call(Behaviour behaviour, string message, object argument = null)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type current = type; method == null && current != typeof(Component); current = current.BaseType)
                {
                    method = current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == (argument == null ? 0 : 1));
                }

                messages[(type, message)] = method;
            }

            try
            {
                method?.Invoke(behaviour, argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogError(exception.InnerException);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>`yield return null` resumes the next frame after Update; WaitForSeconds counts scaled time.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private float resumeTime;
        private int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool IsDue
        {
            get { return Engine.coroutines.Contains(this) && Engine.frame >= resumeFrame && Time.time >= resumeTime; }
        }

        internal void MoveNext()
        {
            Engine.coroutines.Remove(this);
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                return;
            }

            if (more && !owner.destroyed && owner.gameObject.activeInHierarchy)
            {
                resumeTime = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time;
                resumeFrame = Engine.frame + 1;
                Engine.coroutines.Add(this);
            }
        }
    }
}
