// Plain stand-in for Unity's Light: a data holder for type, colour, intensity, range and spot angles; nothing is lit.
namespace UnityEngine
{
    public enum LightType { Directional = 1, Point = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
    }
}
