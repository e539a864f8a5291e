// Plain stand-in for the Input System's actions (InputAction, InputActionMap, InputActionAsset, InputBinding, InputSystem.actions): values read from the bound controls each frame, phases and callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public struct InputBinding
    {
        internal string id;

        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
    }

    public sealed class InputAction
    {
        internal readonly InputActionMap map;
        internal readonly string id;
        internal readonly bool isButton, isVector;
        internal readonly int pressBehavior; // Press(behavior=N) interaction: 0 press only, 1 release only, 2 press and release; -1 none
        internal readonly InputBinding[] bindingArray;
        internal Vector2? hostValue;
        Vector2 value;
        bool held;
        int pressedFrame = -1, releasedFrame = -1, performedFrame = -1;

        internal InputAction(InputActionMap map, string name, string id, string type, string expectedControlType, string interactions, InputBinding[] bindings)
        {
            this.map = map;
            this.name = name;
            this.id = id;
            bindingArray = bindings;
            // Only a Press interaction is read, with its behavior number, in this stub; Hold, Tap
            // and other interactions, and Press's pressPoint, are ignored, whereas Unity applies
            // them.
            Match press = Regex.Match(interactions ?? "", @"Press(\(behavior=(\d)\))?");
            pressBehavior = press.Success ? (press.Groups[2].Success ? int.Parse(press.Groups[2].Value) : 0) : -1;
            isButton = type == "Button" || pressBehavior >= 0;
            isVector = expectedControlType == "Vector2" || bindings.Any(b => b.isComposite && IsVectorComposite(b.path));
        }

        public string name { get; }
        public InputActionMap actionMap => map;
        public IReadOnlyList<InputBinding> bindings => Array.AsReadOnly(bindingArray);
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; }
        public bool triggered => enabled && performedFrame == Time.frameCount;

        public event Action<CallbackContext> started, performed, canceled;

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(enabled ? value : default, isVector, this);
        public bool IsPressed() => enabled && held;
        public bool WasPressedThisFrame() => enabled && pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => enabled && releasedFrame == Time.frameCount;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            value = default;
            // A button already held when its action is enabled does not press it; a value action reports its control at once (initial state check).
            held = isButton && Magnitude(Evaluate()) >= InputRuntime.PressPoint;
            InputRuntime.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Fire(InputActionPhase.Canceled, default, InputActionPhase.Waiting);
            enabled = false;
            phase = InputActionPhase.Disabled;
            value = default;
            held = false;
            InputRuntime.enabledActions.Remove(this);
        }

        public override string ToString() => map.name + "/" + name;

        public struct CallbackContext
        {
            internal InputAction action;
            internal Vector2 value;
            public InputActionPhase phase { get; internal set; }
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value, action.isVector, action);
        }

        /// <summary>
        /// Any action yields a float or a Vector2 in this stub: a vector action gives its length as
        /// a float, and any other action gives (x, 0) as a Vector2, while every other type throws;
        /// Unity instead throws InvalidOperationException whenever the requested type differs from
        /// the bound control's value type.
        /// </summary>
        internal static TValue Convert<TValue>(Vector2 v, bool vector, object source) where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)(vector ? v.magnitude : v.x);
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from '" + source + "'");
        }

        internal static bool IsVectorComposite(string path) => string.Equals(path, "2DVector", StringComparison.OrdinalIgnoreCase) || string.Equals(path, "Dpad", StringComparison.OrdinalIgnoreCase);
        float Magnitude(Vector2 v) => isVector ? v.magnitude : Mathf.Abs(v.x);

        // One input update: the value from the host or the bound controls, then the pressed flags and the phase changes with their callbacks.
        internal void Update()
        {
            Vector2 v = Evaluate(), old = value;
            float magnitude = Magnitude(v);
            bool now = magnitude >= InputRuntime.PressPoint, was = held;
            if (now && !was) pressedFrame = Time.frameCount;
            if (!now && was) releasedFrame = Time.frameCount;
            held = now;
            value = v;
            if (isButton)
            {
                if (now && !was)
                {
                    Fire(InputActionPhase.Started, v, InputActionPhase.Started);
                    if (pressBehavior != 1 && phase == InputActionPhase.Started) Fire(InputActionPhase.Performed, v, InputActionPhase.Performed);
                }
                else if (!now && was && (phase == InputActionPhase.Started || phase == InputActionPhase.Performed))
                {
                    if (pressBehavior >= 1) Fire(InputActionPhase.Performed, v, InputActionPhase.Waiting);
                    else Fire(InputActionPhase.Canceled, v, InputActionPhase.Waiting);
                }
            }
            else if (magnitude > 0f)
            {
                if (phase == InputActionPhase.Waiting)
                {
                    Fire(InputActionPhase.Started, v, InputActionPhase.Started);
                    if (phase == InputActionPhase.Started) Fire(InputActionPhase.Performed, v, InputActionPhase.Started);
                }
                else if (phase == InputActionPhase.Started && !v.Equals(old)) Fire(InputActionPhase.Performed, v, InputActionPhase.Started);
            }
            else if (phase == InputActionPhase.Started) Fire(InputActionPhase.Canceled, v, InputActionPhase.Waiting);
        }

        void Fire(InputActionPhase firing, Vector2 v, InputActionPhase after)
        {
            phase = firing;
            if (firing == InputActionPhase.Performed) performedFrame = Time.frameCount;
            var context = new CallbackContext { action = this, value = v, phase = firing };
            Action<CallbackContext> handlers = firing == InputActionPhase.Started ? started : firing == InputActionPhase.Performed ? performed : canceled;
            InputRuntime.Invoke(handlers, context);
            InputRuntime.Invoke(map.actionTriggered, context);
            if (phase == firing) phase = enabled ? after : InputActionPhase.Disabled;
        }

        // The host's value if it holds the action, else the bound control with the largest actuation (binding overrides honoured).
        Vector2 Evaluate()
        {
            if (hostValue.HasValue) return hostValue.Value;
            Vector2 best = default;
            for (int i = 0; i < bindingArray.Length; i++)
            {
                InputBinding b = bindingArray[i];
                if (b.isPartOfComposite) continue;
                Vector2 v = b.isComposite ? Composite(i) : InputRuntime.FindControl(b.effectivePath, false)?.value ?? default;
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        Vector2 Composite(int index)
        {
            if (!IsVectorComposite(bindingArray[index].path)) return default;
            float up = 0f, down = 0f, left = 0f, right = 0f;
            for (int j = index + 1; j < bindingArray.Length && bindingArray[j].isPartOfComposite; j++)
            {
                // Each part counts with its raw actuation before the sum is normalized, so a part
                // below the press point still turns the vector to full length; Unity's default
                // DigitalNormalized mode counts a part as 1 only once it is pressed past the press
                // point, else 0; for example, up at 0.3 alone gives (0, 1) here but (0, 0) in
                // Unity.
                float part = InputRuntime.FindControl(bindingArray[j].effectivePath, false)?.magnitude ?? 0f;
                switch (bindingArray[j].name?.ToLowerInvariant())
                {
                    case "up": up = Mathf.Max(up, part); break;
                    case "down": down = Mathf.Max(down, part); break;
                    case "left": left = Mathf.Max(left, part); break;
                    case "right": right = Mathf.Max(right, part); break;
                }
            }
            var v = new Vector2(right - left, up - down);
            return v.sqrMagnitude > 0f ? v.normalized : v;
        }
    }

    public sealed class InputActionMap
    {
        internal readonly string name, id;
        internal readonly InputActionAsset asset;
        internal readonly List<InputAction> list = new List<InputAction>();
        internal Action<InputAction.CallbackContext> actionTriggered;

        internal InputActionMap(string name, string id, InputActionAsset asset) { this.name = name; this.id = id; this.asset = asset; }

        public IReadOnlyList<InputAction> actions => list.AsReadOnly();
        public void Enable() { foreach (InputAction a in list) a.Enable(); }
        public void Disable() { foreach (InputAction a in list) a.Disable(); }
        public override string ToString() => (asset != null ? asset.name + ":" : "") + name;

        internal InputAction Find(string nameOrId) =>
            list.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase) || SameId(a.id, nameOrId));
        internal static bool SameId(string id, string text) => id != null && string.Equals(id, text?.Trim('{', '}'), StringComparison.OrdinalIgnoreCase);
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'");

        // "Map/Action", or a plain action name (the first map that has it), or an action id.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash >= 0) found = FindActionMap(actionNameOrId.Substring(0, slash))?.Find(actionNameOrId.Substring(slash + 1));
            else if (actionNameOrId != null)
                foreach (InputActionMap map in maps) if ((found = map.Find(actionNameOrId)) != null) break;
            if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'");
            return found;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || InputActionMap.SameId(m.id, nameOrId));
            if (found == null && throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + name + "'");
            return found;
        }

        internal IEnumerable<InputAction> AllActions => maps.SelectMany(m => m.list);

        // Reads the engine's .inputactions JSON: maps with their actions and bindings (composites and their parts).
        internal static InputActionAsset FromJson(string json)
        {
            JObject root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (JToken m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)m["name"], (string)m["id"], asset);
                JToken[] bindings = (m["bindings"] ?? new JArray()).ToArray();
                foreach (JToken a in m["actions"] ?? new JArray())
                {
                    string actionName = (string)a["name"], actionId = (string)a["id"];
                    InputBinding[] own = bindings
                        .Where(b => string.Equals((string)b["action"], actionName, StringComparison.OrdinalIgnoreCase) || InputActionMap.SameId(actionId, (string)b["action"]))
                        .Select(b => new InputBinding
                        {
                            id = (string)b["id"], name = (string)b["name"] ?? "", path = (string)b["path"] ?? "",
                            isComposite = (bool?)b["isComposite"] ?? false, isPartOfComposite = (bool?)b["isPartOfComposite"] ?? false,
                        }).ToArray();
                    map.list.Add(new InputAction(map, actionName, actionId, (string)a["type"] ?? "Value", (string)a["expectedControlType"] ?? "", (string)a["interactions"], own));
                }
                asset.maps.Add(map);
            }
            return asset;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction referenced;

        public InputAction action => referenced;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.referenced = action;
            reference.name = action != null ? action.ToString() : "";
            return reference;
        }
    }

    public static class InputSystem
    {
        // The project-wide actions, read from the game's src/InputSystem_Actions.inputactions, every map enabled.
        public static InputActionAsset actions => InputRuntime.ProjectWideActions;
    }
}
