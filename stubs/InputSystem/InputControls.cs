// Plain stand-in for the Input System's devices and controls (Keyboard, Mouse, Gamepad, ButtonControl, KeyControl, Vector2Control): control states that the host sets through StandIn.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputDevice owner;
        internal string controlName;
        internal bool isVector;
        internal Vector2 value;
        internal bool held;
        internal int pressedFrame = -1, releasedFrame = -1;

        public string displayName { get; internal set; }
        internal string layoutPath => "<" + owner.controlName + ">/" + controlName;
        internal float magnitude => isVector ? value.magnitude : Mathf.Abs(value.x);

        // A control counts as pressed from the press point on, as a ButtonControl does.
        internal void Set(Vector2 v)
        {
            value = v;
            bool now = magnitude >= InputRuntime.PressPoint;
            if (now && !held) pressedFrame = Time.frameCount;
            if (!now && held) releasedFrame = Time.frameCount;
            held = now;
        }
    }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> controls = new List<InputControl>();
        readonly Dictionary<string, InputControl> byName = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string layout, string display)
        {
            owner = this;
            controlName = layout;
            displayName = display;
            foreach (DeviceLayouts.Control c in DeviceLayouts.Of(layout))
            {
                InputControl control = c.kind == DeviceLayouts.Kind.Key ? new KeyControl()
                    : c.kind == DeviceLayouts.Kind.Button ? new ButtonControl() : (InputControl)new Vector2Control();
                control.owner = this;
                control.controlName = c.name;
                control.displayName = c.displayName;
                control.isVector = c.kind == DeviceLayouts.Kind.Vector2;
                controls.Add(control);
                byName[c.name] = control;
                foreach (string alias in c.aliases) byName[alias] = control;
            }
        }

        internal InputControl Control(string name) => byName.TryGetValue(name, out InputControl c) ? c : null;
        internal T Get<T>(string name) where T : InputControl => (T)byName[name];
    }

    public class Keyboard : InputDevice
    {
        internal Keyboard() : base("Keyboard", "Keyboard") { }
        public static Keyboard current => InputRuntime.keyboard;

        /// <summary>
        /// Here anyKey is an ordinary button control that this class never updates from the other
        /// keys; in Unity it reads as pressed whenever any key is down.
        /// </summary>
        public ButtonControl anyKey => Get<ButtonControl>("anyKey");
        public KeyControl aKey => Get<KeyControl>("a");
        public KeyControl dKey => Get<KeyControl>("d");
        public KeyControl eKey => Get<KeyControl>("e");
        public KeyControl mKey => Get<KeyControl>("m");
        public KeyControl pKey => Get<KeyControl>("p");
        public KeyControl qKey => Get<KeyControl>("q");
        public KeyControl sKey => Get<KeyControl>("s");
        public KeyControl wKey => Get<KeyControl>("w");
        public KeyControl escapeKey => Get<KeyControl>("escape");
        public KeyControl tabKey => Get<KeyControl>("tab");
        public KeyControl leftShiftKey => Get<KeyControl>("leftShift");
        public KeyControl f1Key => Get<KeyControl>("f1");
        public KeyControl f2Key => Get<KeyControl>("f2");
        public KeyControl f3Key => Get<KeyControl>("f3");
        public KeyControl f4Key => Get<KeyControl>("f4");
        public KeyControl f5Key => Get<KeyControl>("f5");
        public KeyControl f6Key => Get<KeyControl>("f6");
        public KeyControl f7Key => Get<KeyControl>("f7");
        public KeyControl f9Key => Get<KeyControl>("f9");
        public KeyControl f10Key => Get<KeyControl>("f10");
        public KeyControl f11Key => Get<KeyControl>("f11");
        public KeyControl f12Key => Get<KeyControl>("f12");
        public KeyControl numpad0Key => Get<KeyControl>("numpad0");
        public KeyControl numpad1Key => Get<KeyControl>("numpad1");
        public KeyControl numpad6Key => Get<KeyControl>("numpad6");
        public KeyControl numpad7Key => Get<KeyControl>("numpad7");
        public KeyControl numpadPlusKey => Get<KeyControl>("numpadPlus");
    }

    public class Mouse : InputDevice
    {
        internal Mouse() : base("Mouse", "Mouse") { }
        public static Mouse current => InputRuntime.mouse;

        public ButtonControl leftButton => Get<ButtonControl>("leftButton");
        public Vector2Control position => Get<Vector2Control>("position");
        public Vector2Control delta => Get<Vector2Control>("delta");
        public Vector2Control scroll => Get<Vector2Control>("scroll");
        public void WarpCursorPosition(Vector2 position) => this.position.Set(position);
    }

    // No gamepad is plugged in until the host first presses or holds a <Gamepad> control.
    public class Gamepad : InputDevice
    {
        /// <summary>
        /// The device's display name is fixed in this stub; in Unity it comes from the gamepad
        /// actually connected.
        /// </summary>
        internal Gamepad() : base("Gamepad", "Xbox Controller") { }
        public static Gamepad current => InputRuntime.gamepad;

        public ButtonControl bButton => Get<ButtonControl>("buttonEast");
        public ButtonControl yButton => Get<ButtonControl>("buttonNorth");
        public Vector2Control rightStick => Get<Vector2Control>("rightStick");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        public bool isPressed => held;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl
    {
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    // The controls of each device layout, with the names that binding paths use and the names shown to the player.
    internal static class DeviceLayouts
    {
        internal enum Kind { Key, Button, Vector2 }
        internal sealed class Control { public string name, displayName, shortName; public Kind kind; public string[] aliases = new string[0]; }

        static readonly Dictionary<string, List<Control>> layouts = new Dictionary<string, List<Control>>(StringComparer.OrdinalIgnoreCase);

        static DeviceLayouts()
        {
            var keys = new List<string>("space enter tab backquote quote semicolon comma period slash backslash leftBracket rightBracket minus equals".Split(' '));
            for (char c = 'a'; c <= 'z'; c++) keys.Add(c.ToString());
            for (int i = 1; i <= 10; i++) keys.Add((i % 10).ToString());
            keys.AddRange("leftShift rightShift leftAlt rightAlt leftCtrl rightCtrl leftMeta rightMeta contextMenu escape leftArrow rightArrow upArrow downArrow backspace pageDown pageUp home end insert delete capsLock numLock printScreen scrollLock pause numpadEnter numpadDivide numpadMultiply numpadPlus numpadMinus numpadPeriod numpadEquals".Split(' '));
            for (int i = 0; i <= 9; i++) keys.Add("numpad" + i);
            for (int i = 1; i <= 12; i++) keys.Add("f" + i);
            var keyboard = new List<Control> { new Control { name = "anyKey", displayName = "Any Key", kind = Kind.Button } };
            foreach (string k in keys)
                keyboard.Add(new Control { name = k, displayName = Display(k), kind = Kind.Key, aliases = char.IsDigit(k[0]) && k.Length == 1 ? new[] { "digit" + k } : new string[0] });
            layouts["Keyboard"] = keyboard;

            layouts["Mouse"] = new List<Control>
            {
                new Control { name = "leftButton", displayName = "Left Button", shortName = "LMB", kind = Kind.Button },
                new Control { name = "rightButton", displayName = "Right Button", shortName = "RMB", kind = Kind.Button },
                new Control { name = "middleButton", displayName = "Middle Button", shortName = "MMB", kind = Kind.Button },
                new Control { name = "forwardButton", displayName = "Forward", kind = Kind.Button },
                new Control { name = "backButton", displayName = "Back", kind = Kind.Button },
                new Control { name = "position", displayName = "Position", kind = Kind.Vector2 },
                new Control { name = "delta", displayName = "Delta", kind = Kind.Vector2 },
                new Control { name = "scroll", displayName = "Scroll", kind = Kind.Vector2 },
            };

            layouts["Gamepad"] = new List<Control>
            {
                new Control { name = "buttonSouth", displayName = "A", kind = Kind.Button, aliases = new[] { "a", "cross" } },
                new Control { name = "buttonEast", displayName = "B", kind = Kind.Button, aliases = new[] { "b", "circle" } },
                new Control { name = "buttonWest", displayName = "X", kind = Kind.Button, aliases = new[] { "x", "square" } },
                new Control { name = "buttonNorth", displayName = "Y", kind = Kind.Button, aliases = new[] { "y", "triangle" } },
                new Control { name = "leftShoulder", displayName = "Left Bumper", shortName = "LB", kind = Kind.Button },
                new Control { name = "rightShoulder", displayName = "Right Bumper", shortName = "RB", kind = Kind.Button },
                new Control { name = "leftTrigger", displayName = "Left Trigger", shortName = "LT", kind = Kind.Button },
                new Control { name = "rightTrigger", displayName = "Right Trigger", shortName = "RT", kind = Kind.Button },
                new Control { name = "start", displayName = "Menu", kind = Kind.Button },
                new Control { name = "select", displayName = "View", kind = Kind.Button },
                new Control { name = "leftStickPress", displayName = "Left Stick Press", shortName = "LS", kind = Kind.Button },
                new Control { name = "rightStickPress", displayName = "Right Stick Press", shortName = "RS", kind = Kind.Button },
                new Control { name = "leftStick", displayName = "Left Stick", kind = Kind.Vector2 },
                new Control { name = "rightStick", displayName = "Right Stick", kind = Kind.Vector2 },
                new Control { name = "dpad", displayName = "D-Pad", kind = Kind.Vector2 },
            };
        }

        internal static List<Control> Of(string layout) => layouts[layout];

        // The name a binding shows (short name first, as GetBindingDisplayString does): "<Keyboard>/leftShift" gives "Left Shift".
        internal static string DisplayString(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            string trimmed = path.TrimStart('/');
            int cut = trimmed.IndexOf('/');
            if (cut < 0) return path;
            string layout = trimmed.Substring(0, cut).Trim('<', '>'), name = trimmed.Substring(cut + 1);
            if (layouts.TryGetValue(layout, out List<Control> list))
                foreach (Control c in list)
                    if (c.name.Equals(name, StringComparison.OrdinalIgnoreCase) || Array.Exists(c.aliases, a => a.Equals(name, StringComparison.OrdinalIgnoreCase)))
                        return c.shortName ?? c.displayName;
            return name;
        }

        // "a" gives "A", "f5" gives "F5", "numpad1" gives "Numpad 1", "upArrow" gives "Up Arrow".
        static string Display(string name)
        {
            if (name.Length == 1 || name[0] == 'f' && char.IsDigit(name[1])) return name.ToUpperInvariant();
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && (char.IsUpper(c) || char.IsDigit(c) && !char.IsDigit(name[i - 1]))) sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }
    }
}
