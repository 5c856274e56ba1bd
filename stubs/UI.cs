// Stand-in for UnityEngine.Events, uGUI (Canvas, Image, Text, Button, EventSystem), the Input
// System (Keyboard and its UI input module) and TextMesh Pro, with the members the scripts call.
// Nothing is drawn: the host prints what these components hold.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            calls.RemoveAll(c => c == call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    /// <summary>No script adds a listener to this kind of event, so an invoke reaches none.</summary>
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1)
        {
        }
    }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Text : Behaviour
    {
        public string text;
        public Font font;
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        /// <summary>
        /// The stand-in's own: a pointer click from the host. It reaches the Button on the target
        /// only through an active EventSystem whose input module has its actions assigned, and only
        /// while that button is active and enabled.
        /// </summary>
        public static bool Click(GameObject target)
        {
            bool inputReady = Engine.Live<EventSystem>()
                .Any(e => e.TryGetComponent(out InputSystemUIInputModule module) && module.isActiveAndEnabled && module.actionsAssigned);
            Button button = target == null ? null : target.GetComponent<Button>();
            if (!inputReady || button == null || !button.isActiveAndEnabled)
            {
                return false;
            }

            button.onClick.Invoke();
            return true;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : Behaviour
    {
        internal bool actionsAssigned;

        public void AssignDefaultActions()
        {
            actionsAssigned = true;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        /// <summary>The setter is the stand-in's own: the host holds and lets go of keys.</summary>
        public bool isPressed { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
    }

    public static class InputSystem
    {
        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            if (device is Keyboard keyboard)
            {
                Keyboard.current = keyboard;
            }

            return device;
        }
    }

    /// <summary>Keyboard.current is null until the host adds a keyboard.</summary>
    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }

        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text;
    }

    public class TMP_Dropdown : UnityEngine.Behaviour
    {
        public int value;
    }
}
