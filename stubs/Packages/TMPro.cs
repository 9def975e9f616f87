// Stand-in for Unity's TextMeshPro package (TMPro): text components keep their text, colour and style; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextOverflowModes { Ellipsis = 1 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
        public FontStyles fontStyle { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Only looked up as a type (a focused input field blocks the city camera).</summary>
    public class TMP_InputField : Selectable { }
}
