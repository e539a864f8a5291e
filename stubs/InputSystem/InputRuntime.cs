// Plain stand-in for the Input System's input updates: the devices, the project-wide actions file, and the presses and releases the host queues, applied at the start of each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using static UnityEngine.InputSystem.InputActionRebindingExtensions;

namespace UnityEngine.InputSystem
{
    internal static class InputRuntime
    {
        internal const float PressPoint = 0.5f;
        internal static Keyboard keyboard = new Keyboard();
        internal static Mouse mouse = new Mouse();
        internal static Gamepad gamepad;
        internal static string actionsFile;
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<RebindingOperation> rebinds = new List<RebindingOperation>();
        static InputActionAsset projectWide;

        sealed class HostEvent { public object target; public Vector2 value; public bool down, tap; }
        static readonly List<HostEvent> queued = new List<HostEvent>(), releases = new List<HostEvent>();

        /// <summary>
        /// Unlike the Input System, which takes the project-wide actions from the project settings,
        /// here they are read from the .inputactions JSON on first use, with every map enabled; the
        /// asset stays cached until SetActionsFile or Reset drops it, and a missing file throws
        /// FileNotFoundException.
        /// </summary>
        internal static InputActionAsset ProjectWideActions
        {
            get
            {
                if (projectWide != null) return projectWide;
                string file = actionsFile ?? FindActionsFile();
                if (file == null || !File.Exists(file))
                    throw new FileNotFoundException("No project-wide actions: src/InputSystem_Actions.inputactions was not found above " + Directory.GetCurrentDirectory()
                        + " nor " + AppContext.BaseDirectory + "; give its path with StandIn.SetInputActionsFile.", file);
                projectWide = InputActionAsset.FromJson(File.ReadAllText(file));
                foreach (InputActionMap map in projectWide.maps) map.Enable();
                return projectWide;
            }
        }

        // The game's build ships the file beside its assembly; else it is looked for in src/ above the working folder.
        static string FindActionsFile()
        {
            string shipped = Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions");
            if (File.Exists(shipped)) return shipped;
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "src", "InputSystem_Actions.inputactions");
                    if (File.Exists(path)) return path;
                }
            return null;
        }

        internal static void SetActionsFile(string path)
        {
            actionsFile = path;
            DropActions();
        }

        static void DropActions()
        {
            foreach (InputAction a in enabledActions.ToArray()) a.Disable();
            projectWide = null;
        }

        internal static void Reset()
        {
            DropActions();
            enabledActions.Clear();
            rebinds.Clear();
            queued.Clear();
            releases.Clear();
            keyboard = new Keyboard();
            mouse = new Mouse();
            gamepad = null;
        }

        // "<Keyboard>/space" or "/Keyboard/space"; a <Gamepad> path plugs the gamepad in when connect is set.
        internal static InputControl FindControl(string path, bool connect)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string device, control;
            if (path[0] == '<')
            {
                int close = path.IndexOf('>');
                if (close < 0) return null;
                device = path.Substring(1, close - 1);
                control = path.Substring(close + 1).TrimStart('/');
            }
            else if (path[0] == '/')
            {
                string[] parts = path.Substring(1).Split(new[] { '/' }, 2);
                device = parts[0];
                control = parts.Length > 1 ? parts[1] : "";
            }
            else return null;
            InputDevice d = null;
            // Device names match without regard to case, and a gamepad path plugs in a new gamepad
            // when connect is set; in the Input System, devices appear only when added or
            // connected, and a path to a missing device finds nothing.
            if (device.Equals("Keyboard", StringComparison.OrdinalIgnoreCase)) d = keyboard;
            else if (device.Equals("Mouse", StringComparison.OrdinalIgnoreCase) || device.Equals("Pointer", StringComparison.OrdinalIgnoreCase)) d = mouse;
            else if (device.Equals("Gamepad", StringComparison.OrdinalIgnoreCase)) d = gamepad ?? (connect ? gamepad = new Gamepad() : null);
            return d?.Control(control);
        }

        internal static IEnumerable<InputControl> Controls()
        {
            IEnumerable<InputControl> all = keyboard.controls.Concat(mouse.controls);
            return gamepad != null ? all.Concat(gamepad.controls) : all;
        }

        // The host's side: a control path ("<Keyboard>/space") or an action ("Player/Jump" or "Jump") of the project-wide actions.
        static object Resolve(string target)
        {
            if (string.IsNullOrEmpty(target)) throw new ArgumentException("No action or control given");
            if (target[0] == '<' || target[0] == '/')
                return FindControl(target, true) ?? throw new ArgumentException("No input control at '" + target + "'");
            return ProjectWideActions.FindAction(target) ?? throw new ArgumentException("No action '" + target + "' in the project-wide actions");
        }

        internal static void Queue(string target, Vector2? value, bool tap)
        {
            object t = Resolve(target);
            bool vector = t is InputControl c ? c.isVector : ((InputAction)t).isVector;
            queued.Add(new HostEvent { target = t, value = value ?? (vector ? new Vector2(0f, 1f) : new Vector2(1f, 0f)), down = true, tap = tap });
        }

        internal static void QueueRelease(string target) => queued.Add(new HostEvent { target = Resolve(target) });

        // Start of a frame: last frame's taps are released, then the queued presses and releases are applied; anyKey follows the keys;
        // rebinding operations look at what was pressed; every enabled action updates and fires its callbacks.
        internal static void BeginFrame()
        {
            var events = new List<HostEvent>(releases);
            releases.Clear();
            events.AddRange(queued);
            queued.Clear();
            foreach (HostEvent e in events)
            {
                // Values are written straight into the control or action here, not through
                // timestamped device events as in the Input System, so of several events for one
                // target in a frame only the last one's value remains when the actions update.
                if (e.target is InputControl control) control.Set(e.down ? e.value : default);
                else ((InputAction)e.target).hostValue = e.down ? e.value : (Vector2?)null;
                if (e.tap) releases.Add(new HostEvent { target = e.target });
            }
            keyboard.anyKey.Set(keyboard.controls.Any(k => k is KeyControl && k.held) ? new Vector2(1f, 0f) : default);
            foreach (RebindingOperation op in rebinds.ToArray()) if (rebinds.Contains(op)) op.Update();
            foreach (InputAction action in enabledActions.ToArray()) if (action.enabled) action.Update();
        }

        // Callbacks run one by one, an exception is logged as the engine does and the others still run.
        internal static void Invoke<T>(Action<T> handlers, T arg)
        {
            if (handlers == null) return;
            foreach (Action<T> handler in handlers.GetInvocationList())
            {
                try { handler(arg); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
