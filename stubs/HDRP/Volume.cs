// Plain stand-in for the render pipelines' volume framework (UnityEngine.Rendering, Core RP): Volume, VolumeProfile with its real TryGet, VolumeComponent and parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
        [SerializeField] VolumeProfile m_Profile;

        // As the engine does, reading profile on a volume without one gives it a new, empty profile.
        public VolumeProfile profile
        {
            // With m_Profile set, this returns that shared asset itself, so edits reach every user
            // of it; Unity's profile instead gives each volume its own copy of the shared profile.
            get => m_Profile != null ? m_Profile : m_Profile = ScriptableObject.CreateInstance<VolumeProfile>();
            set => m_Profile = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if ((object)c != null && c.GetType() == typeof(T)) { component = (T)c; return true; }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;
        [SerializeField] bool m_OverrideState;

        public VolumeParameter(T value) { m_Value = value; }

        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
        public virtual T value { get => m_Value; set => m_Value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value) { }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;

        public ClampedFloatParameter(float value, float min, float max) : base(value) { this.min = min; this.max = max; }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value) : base(value) { }
    }
}
