// Plain stand-in for the Input System's PlayerInput and InputValue: enables its actions' first map while enabled and sends On<Action>(InputValue) messages to its GameObject (SendMessages behaviour).
using System;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] InputActionAsset m_Actions;
        [NonSerialized] InputActionAsset hooked;
        [NonSerialized] InputActionMap currentMap;

        // Without an asset set, the project-wide actions (the game's InputSystem_Actions asset, as its scenes assign it).
        public InputActionAsset actions
        {
            get => m_Actions != null ? m_Actions : (m_Actions = InputSystem.actions);
            set
            {
                bool active = hooked != null;
                if (active) Deactivate();
                m_Actions = value;
                if (active) Activate();
            }
        }

        void OnEnable() => Activate();
        void OnDisable() => Deactivate();

        void Activate()
        {
            hooked = actions;
            if (hooked == null) return;
            currentMap = hooked.maps.FirstOrDefault();
            currentMap?.Enable();
            foreach (InputActionMap map in hooked.maps) map.actionTriggered += OnActionTriggered;
        }

        void Deactivate()
        {
            if (hooked == null) return;
            foreach (InputActionMap map in hooked.maps) map.actionTriggered -= OnActionTriggered;
            currentMap?.Disable();
            hooked = null;
        }

        // As the engine's SendMessages: every performed, and the cancel of a value action (back to its default value).
        void OnActionTriggered(InputAction.CallbackContext context)
        {
            InputAction action = context.action;
            if (context.phase != InputActionPhase.Performed && (context.phase != InputActionPhase.Canceled || action.isButton)) return;
            SendMessage("On" + action.name.Replace(" ", ""), new InputValue(context.value, action.isVector), SendMessageOptions.DontRequireReceiver);
        }
    }

    public class InputValue
    {
        readonly Vector2 value;
        readonly bool vector;

        internal InputValue(Vector2 value, bool vector) { this.value = value; this.vector = vector; }

        public TValue Get<TValue>() where TValue : struct => InputAction.Convert<TValue>(value, vector, "InputValue");
        public bool isPressed => Get<float>() >= InputRuntime.PressPoint;
    }
}

namespace UnityEngine.InputSystem.UI
{
    // src/ imports this namespace (RebindUI.cs) without using its types; the UI input module itself is not part of the stand-in.
    internal static class NamespaceAnchor { }
}
