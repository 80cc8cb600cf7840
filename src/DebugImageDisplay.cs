/*
 * Shows a sprite or a texture in a frame whose aspect ratio follows the image. Each SetupParams
 * constructor fills only one of the two, and setup turns on only the matching display.
 */
using UnityEngine;
using UnityEngine.UI;
public class DebugImageDisplay : DebugLayoverUiElement<DebugImageDisplay.SetupParams>
{
    public class SetupParams : DebugLayoverUiElementSetup<DebugImageDisplay>
    {
        public Texture DisplayTexture { get; }
        public Sprite DisplaySprite { get; }

        public SetupParams(string displayName, Texture texture): base(displayName, "")
        {
            DisplayTexture = texture;
            DisplaySprite = null;
        }
        
        public SetupParams(string displayName, Sprite sprite): base(displayName, "")
        {
            DisplayTexture = null;
            DisplaySprite = sprite;
        }

        public override string GetDescription()
        {
            // Missing images print as 'null', for example "Image 'X' | sprite='null' |
            // texture='Y'".
            return  "Image '" + DisplayName + "' | sprite='" + (DisplaySprite?.name ?? "null") + "' | texture='" + (DisplayTexture?.name ?? "null") + "'";
        }
    }

    #region SerializedFields
    [SerializeField] private RawImage textureDisplay;
    [SerializeField] private Image spriteDisplay;
    [SerializeField] private AspectRatioFitter ratioFitter;

    #endregion

    protected override void CustomSetup(SetupParams uiSetup)
    {
        bool isSprite = uiSetup.DisplaySprite != null;
        bool isTexture = uiSetup.DisplayTexture != null;
        
        spriteDisplay.gameObject.SetActive(isSprite);
        textureDisplay.gameObject.SetActive(isTexture);

        // With neither image the dimensions stay 1 by 1, giving a ratio of 1. A texture is read
        // second, so it would win over a sprite.
        Vector2 dimensions = Vector2.one;
        if (isSprite)
        {
            spriteDisplay.sprite = uiSetup.DisplaySprite;
            dimensions = uiSetup.DisplaySprite.rect.size;
        }

        if (isTexture)
        {
            textureDisplay.texture = uiSetup.DisplayTexture;
            dimensions = new Vector2(uiSetup.DisplayTexture.width, uiSetup.DisplayTexture.height);
        }

        // For example, a 1920 by 1080 texture gives 1920 / 1080 ≈ 1.78.
        ratioFitter.aspectRatio = dimensions.x / dimensions.y;
    }

    protected override void CustomCleanup()
    {
        // Drops both image references and returns the fitter to a ratio of 1, so a reused element
        // shows no stale image.
        textureDisplay.texture = null;
        spriteDisplay.sprite = null;
        ratioFitter.aspectRatio = 1;
    }
}
