// Stand-in for the TextMesh Pro package: TMP_Text, TextMeshProUGUI and TextMeshPro (text and its settings kept, nothing drawn).
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Left,
        Center,
        Right
    }

    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        UpperCase = 16
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public virtual Vector4 margin { get; set; }
        public virtual Material fontMaterial { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public FontStyles fontStyle { get; set; }
        public float fontSizeMax { get; set; } = 72f;

        // No glyphs are laid out here: the text is taken to fill its rectangle.
        public Bounds textBounds
        {
            get
            {
                var rt = rectTransform;
                return rt == null ? default : new Bounds(rt.rect.center, rt.rect.size);
            }
        }

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;

        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
