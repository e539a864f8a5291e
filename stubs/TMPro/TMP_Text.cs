// Plain stand-in for TextMesh Pro's text components (TMPro): TMP_Text and TextMeshProUGUI hold their text and look; nothing is laid out or drawn.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}
