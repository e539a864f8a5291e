// Plain stand-in for Unity's LayerMask: Unity's built-in layers, and each new name given the next free index on first use.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        static string[] names = NewNames();

        public int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }

        static string[] NewNames() { var n = new string[32]; builtIn.CopyTo(n, 0); return n; }
        internal static void Reset() => names = NewNames();

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int index = Array.IndexOf(names, layerName);
            if (index >= 0) return index;
            // Unknown names claim the next free index from 8 up in this stub; Unity's NameToLayer
            // returns -1 for a layer not defined in the project.
            for (int i = 8; i < 32; i++)
                if (names[i] == null) { names[i] = layerName; return i; }
            return -1;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
