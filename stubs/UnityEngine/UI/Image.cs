// Stand-in for the Unity engine: Image, RawImage and Text UI graphics (their values are kept).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public override Texture mainTexture => sprite == null ? null : sprite.texture;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        // With no texture the engine draws (and answers) its white texture.
        public override Texture mainTexture => texture ? texture : Texture2D.whiteTexture;
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }
}
