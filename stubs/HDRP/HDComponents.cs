// Plain stand-in for HDRP's components (UnityEngine.Rendering.HighDefinition): the additional light data and the custom pass volume, kept as set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalLightData : MonoBehaviour
    {
        public float lightDimmer { get; set; } = 1f;
        public float volumetricDimmer { get; set; } = 1f;
    }

    [Serializable]
    public abstract class CustomPass { }

    [Serializable]
    public class FullScreenCustomPass : CustomPass
    {
        public Material fullscreenPassMaterial;
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public List<CustomPass> customPasses = new List<CustomPass>();
    }
}
