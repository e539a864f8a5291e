// Plain stand-in for Unity's UI layout (UnityEngine.UI): CanvasScaler holds nothing, LayoutRebuilder does nothing (there is no layout pass).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour { }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
