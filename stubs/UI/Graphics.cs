// Plain stand-in for Unity's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image and RawImage as data holders; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        static Material defaultMaterial;
        Material m_Material;
        // As the engine does, a graphic without its own material reads the shared default UI material.
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial ??= new Material(Shader.Find("UI/Default")); set => m_Material = value; }
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic { }
}
