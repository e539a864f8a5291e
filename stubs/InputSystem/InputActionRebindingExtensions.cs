// Plain stand-in for the Input System's InputActionRebindingExtensions: binding display strings, binding overrides saved and loaded as JSON, and interactive rebinding that completes when the host presses a control.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        // A composite shows its parts as "W/A/S/D" (up/left/down/right); a plain binding shows its control's name.
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            InputBinding[] all = action.bindingArray;
            if (!all[bindingIndex].isComposite) return DeviceLayouts.DisplayString(all[bindingIndex].effectivePath);
            var parts = new List<InputBinding>();
            for (int j = bindingIndex + 1; j < all.Length && all[j].isPartOfComposite; j++) parts.Add(all[j]);
            string[] order = { "up", "left", "down", "right" };
            return string.Join("/", parts.OrderBy(p => { int i = Array.IndexOf(order, p.name?.ToLowerInvariant()); return i < 0 ? order.Length : i; })
                .Select(p => DeviceLayouts.DisplayString(p.effectivePath)));
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, Math.Max(0, bindingIndex));

        // {"bindings":[{"action":"Player/Jump","id":"<binding id>","path":"<Keyboard>/k","interactions":"","processors":""}]}
        public static string SaveBindingOverridesAsJson(this InputActionMap actions)
        {
            var list = new JArray();
            foreach (InputAction action in actions.list)
                foreach (InputBinding b in action.bindingArray)
                    if (b.overridePath != null)
                        list.Add(new JObject { ["action"] = action.ToString(), ["id"] = b.id, ["path"] = b.overridePath, ["interactions"] = "", ["processors"] = "" });
            return new JObject { ["bindings"] = list }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static void LoadBindingOverridesFromJson(this InputActionAsset actions, string json, bool removeExisting = true)
        {
            if (removeExisting) actions.RemoveAllBindingOverrides();
            foreach (JToken entry in JObject.Parse(json)["bindings"] ?? new JArray())
                foreach (InputAction action in actions.AllActions)
                    for (int i = 0; i < action.bindingArray.Length; i++)
                        if (InputActionMap.SameId(action.bindingArray[i].id, (string)entry["id"])) action.bindingArray[i].overridePath = (string)entry["path"];
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset actions)
        {
            foreach (InputAction action in actions.AllActions)
                for (int i = 0; i < action.bindingArray.Length; i++) action.bindingArray[i].overridePath = null;
        }

        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction action;
            readonly int bindingIndex;
            string cancelPath;
            float waitForAnother;
            Action<RebindingOperation> onComplete, onCancel;
            InputControl candidate;
            float matchTime;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; this.bindingIndex = bindingIndex; }

            public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
            public RebindingOperation OnMatchWaitForAnother(float seconds) { waitForAnother = seconds; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (action.enabled) throw new InvalidOperationException("Cannot rebind action '" + action + "' while it is enabled");
                if (!InputRuntime.rebinds.Contains(this)) InputRuntime.rebinds.Add(this);
                return this;
            }

            public void Dispose() => InputRuntime.rebinds.Remove(this);

            // Each input update: the canceling control cancels; another freshly pressed control of the expected kind is the match,
            // applied as the binding's override once no other match came for the wait time.
            internal void Update()
            {
                bool wantsVector = action.isVector && !action.bindingArray[bindingIndex].isPartOfComposite;
                foreach (InputControl c in InputRuntime.Controls())
                {
                    if (c.pressedFrame != Time.frameCount) continue;
                    if (cancelPath != null && InputRuntime.FindControl(cancelPath, false) == c)
                    {
                        Dispose();
                        InputRuntime.Invoke(onCancel, this);
                        return;
                    }
                    bool fits = wantsVector ? c.isVector && !(c.owner is Mouse) : c is ButtonControl && c.controlName != "anyKey";
                    // Only the first fitting control is kept here, and later presses neither
                    // replace it nor restart the wait; Unity keeps collecting candidates while
                    // waiting and applies the best-scoring one.
                    if (fits && candidate == null) { candidate = c; matchTime = Time.unscaledTime; }
                }
                if (candidate == null || Time.unscaledTime + 1e-5f < matchTime + waitForAnother) return;
                action.bindingArray[bindingIndex].overridePath = candidate.layoutPath;
                Dispose();
                InputRuntime.Invoke(onComplete, this);
            }
        }
    }
}
