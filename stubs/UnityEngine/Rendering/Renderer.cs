// Plain stand-in for Unity's Renderer, MeshRenderer and LineRenderer: enabled, materials (instanced on first .material read, as Unity does), bounds, property blocks and line points; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material shared;
        bool instanced, boundsSet;
        Bounds boundsOverride;
        Dictionary<int, object> block = new Dictionary<int, object>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
        public Material material
        {
            get
            {
                if (!instanced && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        // World box of the unit cube (Unity's default mesh) under the transform, unless set.
        public Bounds bounds
        {
            get
            {
                if (boundsSet) return boundsOverride;
                var b = new Bounds(transform.position, Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
                return b;
            }
            set { boundsOverride = value; boundsSet = true; }
        }

        /// <summary>
        /// A null block throws here, because its properties are read. Unity's SetPropertyBlock
        /// takes null as clearing the renderer's block.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = new Dictionary<int, object>(properties.properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.properties = new Dictionary<int, object>(block);
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public Gradient colorGradient { get; set; } = new Gradient();

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, Mathf.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }
}
