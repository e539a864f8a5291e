// Plain stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, TextAnchor): nothing is drawn; the labels of each OnGUI pass are kept for the host to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();

        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }

    public static partial class StandIn
    {
        /// <summary>The texts that GUI.Label drew in the last frame's OnGUI pass.</summary>
        public static IReadOnlyList<string> GuiLabels => GUI.labels;
    }
}
