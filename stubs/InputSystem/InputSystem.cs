// Stand-in for the Unity Input System (devices, controls, actions, bindings and paths): a small working
// replacement. The host adds a Keyboard and a Mouse, presses and releases their controls and sets the
// mouse's scroll and delta for one frame; an action resolves its binding's effective path on them.
using System.Text;

namespace UnityEngine.InputSystem
{
    using Controls;

    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = [];

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T();
            // Adding a device drops any device of the same type, so at most one keyboard and one
            // mouse exist. The Input System keeps every added device.
            devices.RemoveAll(other => other.GetType() == typeof(T));
            devices.Add(device);
            return device;
        }

        public static void RemoveAllDevices() => devices.Clear();

        /// <summary>"&lt;Mouse&gt;/leftButton" gives the current mouse's leftButton; null when none.</summary>
        internal static InputControl? Resolve(string? path)
        {
            var end = path?.IndexOf(">/", StringComparison.Ordinal) ?? -1;
            if (end < 0 || !path!.StartsWith('<'))
                return null;
            var layout = path[1..end];
            return devices.FirstOrDefault(d => d.GetType().Name.Equals(layout, StringComparison.OrdinalIgnoreCase))?.Child(path[(end + 2)..]);
        }

        /// <summary>Called by the frame: presses stop counting as new, scroll and delta go back to zero.</summary>
        internal static void EndFrame()
        {
            foreach (var control in devices.SelectMany(d => d.controls.Values))
                control.EndFrame();
        }
    }

    public class InputControl
    {
        internal virtual void EndFrame()
        {
        }
    }

    public abstract class InputDevice : InputControl
    {
        internal readonly Dictionary<string, InputControl> controls = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The named control; a keyboard makes a key for any name.</summary>
        public InputControl this[string name] => Child(name) ?? throw new KeyNotFoundException(name);

        internal virtual InputControl? Child(string name) => controls.GetValueOrDefault(name);

        private protected T Add<T>(string name, T control) where T : InputControl
        {
            controls[name] = control;
            return control;
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard? current => InputSystem.devices.OfType<Keyboard>().FirstOrDefault();

        public ButtonControl leftShiftKey => this["leftShift"];

        public ButtonControl rightShiftKey => this["rightShift"];

        /// <summary>The key by control name ("w", "space", "leftCtrl", "f1"), made when first asked for.</summary>
        public new ButtonControl this[string keyName] => (ButtonControl)base[keyName];

        /// <summary>
        /// A key is made for any name asked for. In the Input System a keyboard has a fixed set of
        /// keys, and the indexer throws KeyNotFoundException for a name that is none of them.
        /// </summary>
        internal override InputControl Child(string name) => base.Child(name) ?? Add(name, new ButtonControl());
    }

    public class Mouse : InputDevice
    {
        public Mouse()
        {
            leftButton = Add("leftButton", new ButtonControl());
            rightButton = Add("rightButton", new ButtonControl());
            middleButton = Add("middleButton", new ButtonControl());
            scroll = Add("scroll", new Vector2Control());
            delta = Add("delta", new Vector2Control());
        }

        public static Mouse? current => InputSystem.devices.OfType<Mouse>().FirstOrDefault();

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }
        public Vector2Control delta { get; }
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public struct InputBinding
    {
        public string path;
        public string? overridePath;
        public string groups;
        public bool isComposite;
        public bool isPartOfComposite;

        /// <summary>A user's override where there is one, else the path.</summary>
        public readonly string effectivePath => overridePath ?? path;
    }

    /// <summary>
    /// The action reads its controls whenever asked and has no Enable step. In the Input System an
    /// action that has not been enabled reads as not pressed and gives default values.
    /// </summary>
    public class InputAction(string? name = null, InputActionType type = default, string? binding = null, string? groups = null)
    {
        private readonly List<InputBinding> _bindings =
            binding is null ? [] : [new InputBinding { path = binding, groups = groups ?? "" }];

        public string name { get; } = name ?? "";

        public InputActionType type { get; } = type;

        public IReadOnlyList<InputBinding> bindings => _bindings;

        /// <summary>A rebinding: the binding now resolves to newPath.</summary>
        public void ApplyBindingOverride(int bindingIndex, string newPath) =>
            _bindings[bindingIndex] = _bindings[bindingIndex] with { overridePath = newPath };

        public bool IsPressed() => Controls().OfType<ButtonControl>().Any(c => c.isPressed);

        public bool WasPressedThisFrame() => Controls().OfType<ButtonControl>().Any(c => c.wasPressedThisFrame);

        public T ReadValue<T>() where T : struct
        {
            foreach (var control in Controls())
            {
                if (control is Vector2Control vector && vector.ReadValue() is T value)
                    return value;
                if (control is ButtonControl button && typeof(T) == typeof(float))
                    return (T)(object)(button.isPressed ? 1f : 0f);
            }

            return default;
        }

        private IEnumerable<InputControl> Controls() =>
            _bindings.Select(b => InputSystem.Resolve(b.effectivePath)).OfType<InputControl>();
    }

    public class InputActionAsset
    {
        private readonly Dictionary<string, InputAction> _actions = [];

        internal void Add(InputAction action) => _actions.Add(action.name, action);

        /// <summary>An id that no action has throws.</summary>
        public InputAction this[string actionNameOrId] =>
            _actions.TryGetValue(actionNameOrId, out var action)
                ? action
                : throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}'");
    }

    public static class InputControlPath
    {
        [Flags]
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 2
        }

        /// <summary>"&lt;Keyboard&gt;/leftCtrl" reads "Left Ctrl [Keyboard]", or "Left Ctrl" without the device.</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            var slash = path.LastIndexOf('/');
            var control = path[(slash + 1)..];
            var words = new StringBuilder();
            for (var i = 0; i < control.Length; i++)
            {
                if (i > 0 && char.IsUpper(control[i]))
                    words.Append(' ');
                words.Append(i == 0 ? char.ToUpperInvariant(control[i]) : control[i]);
            }

            if (options.HasFlag(HumanReadableStringOptions.OmitDevice) || slash < 0)
                return words.ToString();
            return $"{words} [{path[..slash].Trim('<', '>')}]";
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        public bool isPressed { get; private set; }

        public bool wasPressedThisFrame { get; private set; }

        /// <summary>
        /// The state changes at once. The Input System's ButtonControl has no Press or Release; its
        /// state changes only through queued input events handled in the next update.
        /// </summary>
        public void Press()
        {
            wasPressedThisFrame |= !isPressed;
            isPressed = true;
        }

        public void Release() => isPressed = false;

        internal override void EndFrame() => wasPressedThisFrame = false;
    }

    public class Vector2Control : InputControl
    {
        private Vector2 _value;

        public Vector2 ReadValue() => _value;

        /// <summary>The value holds until the frame ends.</summary>
        public void Set(Vector2 value) => _value = value;

        internal override void EndFrame() => _value = Vector2.zero;
    }
}
