// Plain stand-in for the Input System, the host's side: press, hold and release actions and controls; the frame loop applies them at the start of the next frame.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static partial class StandIn
    {
        // actionOrControl: an action of the project-wide actions ("Player/Jump" or "Jump") or a control path ("<Keyboard>/space", "<Mouse>/leftButton").
        // Without a value: fully actuated (1 for a button, (0, 1) for a 2D vector). Press releases it again one frame later.
        public static void Press(string actionOrControl) => InputRuntime.Queue(actionOrControl, null, true);
        public static void Press(string actionOrControl, Vector2 value) => InputRuntime.Queue(actionOrControl, value, true);
        public static void Hold(string actionOrControl) => InputRuntime.Queue(actionOrControl, null, false);
        public static void Hold(string actionOrControl, Vector2 value) => InputRuntime.Queue(actionOrControl, value, false);
        public static void Release(string actionOrControl) => InputRuntime.QueueRelease(actionOrControl);

        // Reads the project-wide actions from this file instead of src/InputSystem_Actions.inputactions found above the working folder.
        public static void SetInputActionsFile(string path) => InputRuntime.SetActionsFile(path);

        static partial void InputBeginFrame() => InputRuntime.BeginFrame();
        static partial void InputReset() => InputRuntime.Reset();
    }
}
