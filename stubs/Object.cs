// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): only what the game's scripts call, and the lifetime rules they rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object lifetime: a destroyed object compares equal to null, and components
    /// are found by type on their GameObject. It departs from Unity in these places:
    /// FindObjectsByType ignores its sort mode, Instantiate shares arrays and plain serializable
    /// objects instead of copying them, and Instantiate leaves UnityEvents empty. Component.name
    /// cannot rename the object, AddComponent honours only the first [RequireComponent] type, Find
    /// takes no paths, an unknown tag does not throw, and a coroutine starts even on an inactive
    /// object.
    /// </summary>
    public enum FindObjectsSortMode
    {
        None,
        InstanceID,
    }

    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        internal bool destroyed;
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aMissing = a is null || a.destroyed;
            bool bMissing = b is null || b.destroyed;
            return aMissing || bMissing ? aMissing && bMissing : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other is null && destroyed;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        /// <summary>Takes effect at the end of the frame: OnDisable, then OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed)
            {
                Engine.QueueDestroy(obj);
            }
        }

        /// <summary>
        /// Unity sorts the result by instance ID when asked; the argument is ignored here, so the
        /// order is whatever Engine.Live gives.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return Engine.Live<T>().ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return Engine.Live<T>().FirstOrDefault();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return Engine.Live<T>().FirstOrDefault();
        }

        /// <summary>
        /// Clones the whole hierarchy of the original (or of the component's object), copying
        /// serialized fields and pointing references into the original at their clones.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<Object, Object>();
            Engine.hold++;
            GameObject copy;
            try
            {
                copy = CopyHierarchy(source, clones);
                foreach (KeyValuePair<Object, Object> pair in clones)
                {
                    if (pair.Key is Component component)
                    {
                        CopyFields(component, (Component)pair.Value, clones);
                    }
                }

                copy.name = source.name + "(Clone)";
                copy.transform.SetParent(parent, false);
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            finally
            {
                Engine.hold--;
            }

            Engine.Wake(copy);
            return (T)clones[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.selfActive = source.activeSelf;
            clones[source] = copy;
            clones[source.transform] = copy.transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                clones[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            }

            foreach (Transform child in source.transform.children)
            {
                CopyHierarchy(child.gameObject, clones).transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> clones)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field, type.Assembly == typeof(Object).Assembly))
                    {
                        field.SetValue(copy, CopyValue(field.GetValue(source), clones));
                    }
                }
            }
        }

        /// <summary>
        /// The fields Unity serializes: the stand-in's own state, and the public or
        /// [SerializeField] fields of scripts; never readonly fields or delegates.
        /// </summary>
        internal static bool IsSerialized(FieldInfo field, bool standIn)
        {
            return !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute))
                && !typeof(Delegate).IsAssignableFrom(field.FieldType)
                && (standIn || field.IsPublic || field.IsDefined(typeof(SerializeField)));
        }

        /// <summary>
        /// Unity deep-copies arrays and nested serializable objects and keeps a UnityEvent's
        /// persistent listeners. Here arrays and plain objects are shared with the original,
        /// references inside arrays are not remapped, and events come back empty.
        /// </summary>
        private static object CopyValue(object value, Dictionary<Object, Object> clones)
        {
            if (value is Object reference)
            {
                return clones.TryGetValue(reference, out Object clone) ? clone : reference;
            }

            if (value is Events.UnityEventBase)
            {
                return Activator.CreateInstance(value.GetType());
            }

            if (value is IList list && !(value is Array))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, clones));
                }

                return copy;
            }

            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = (Transform)Attach(new Transform());
        }

        public Transform transform { get; }

        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return selfActive; }
        }

        public bool activeInHierarchy
        {
            get { return selfActive && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            selfActive = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.ActivityChanged(this, !wasActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the [RequireComponent] types first; on an active object calls Awake, then OnEnable.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.m_Type0) is null)
                {
                    AddComponent(required.m_Type0);
                }
            }

            var component = Attach((Component)Activator.CreateInstance(type, true));
            CreateSerializedInstances(component);
            if (activeInHierarchy)
            {
                Engine.Wake(component);
            }

            return component;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
            return component;
        }

        /// <summary>As Unity's serializer does, a script's serialized fields of serializable classes are never left null.</summary>
        private static void CreateSerializedInstances(Component component)
        {
            for (Type type = component.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (IsSerialized(field, false) && fieldType.IsClass && fieldType.IsDefined(typeof(SerializableAttribute), false) && fieldType != typeof(string)
                        && !fieldType.IsArray && !fieldType.IsAbstract && fieldType.GetConstructor(Type.EmptyTypes) != null
                        && field.GetValue(component) == null)
                    {
                        field.SetValue(component, Activator.CreateInstance(fieldType));
                    }
                }
            }
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (!component.destroyed && component is T match)
                {
                    return match;
                }
            }

            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }

            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found != null)
                {
                    break;
                }

                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
            }

            return found;
        }

        /// <summary>
        /// Unity treats a name containing '/' as a path through the hierarchy; this stub compares
        /// the whole name.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);
        }

        /// <summary>
        /// Unity throws for a tag that is not defined; this stub just returns an empty array.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(o => o.activeInHierarchy && o.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        /// <summary>
        /// Only the getter is overridden, so setting a component's name writes the base field and
        /// leaves the GameObject's name unchanged, unlike Unity, which renames the object.
        /// </summary>
        public override string name
        {
            get { return gameObject.name; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return gameObject.TryGetComponent(out component);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        internal virtual bool IsLive
        {
            get { return !destroyed && gameObject.activeInHierarchy; }
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        /// <summary>True between the OnEnable and the OnDisable that the stand-in sent.</summary>
        [NonSerialized] internal bool enableSent;
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        Engine.Enable(this);
                    }
                    else
                    {
                        Engine.Disable(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return IsLive; }
        }

        internal override bool IsLive
        {
            get { return enabled && base.IsLive; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield at once; stops with its object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.MoveNext();
            return coroutine;
        }
    }
}
