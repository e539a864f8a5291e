// Plain stand-in for HDRP's volume overrides (UnityEngine.Rendering.HighDefinition): the settings the game reads and writes, kept as set.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.HighDefinition
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public float nearMaxBlur { get; set; } = 4f;
        public float farMaxBlur { get; set; } = 8f;
    }

    /// <summary>
    /// Fog has no parameters in this stub, unlike HDRP's Fog, which has many, such as meanFreePath.
    /// </summary>
    public sealed class Fog : VolumeComponent { }
}
