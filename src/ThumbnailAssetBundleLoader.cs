/*
 * Shows an item thumbnail on any assigned RawImage, Image and SpriteRenderer. Load turns an id
 * into a bundle name by adding a thumbnail suffix unless loadFullImage is set, may show a default
 * item graphic meanwhile, and starts the base load. OnLoadComplete loads the Texture2D
 * synchronously and applies it to every assigned display. The Load caller's callback receives true
 * on success or when the id equals the stored name, and false on failure.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.AssetBundleSystem;

public class ThumbnailAssetBundleLoader : AssetBundleGraphicLoader {
    /// <summary>
    /// At least 1 required
    /// </summary>
    [Header("At least 1 required")]
    [SerializeField]
    private RawImage thumbnailDisplay;
    [SerializeField]
    private Image imageDisplay;
    [SerializeField]
    private SpriteRenderer spriteDisplay;

    [Header("Variables")]
    public bool loadFullImage;
    public bool displayDefaultImageUntilLoaded = true;
    /// <summary>
    /// When true, the suffix is "_t" instead of "-t".
    /// </summary>
    protected bool useUnderscoreThumbnailSeparator;

    protected Action<bool> onLoadCompleteCallback;

    /// <summary>
    /// Set by Load; Awake hides the displays only if no Load has run yet, so an early Load keeps
    /// its default graphic.
    /// </summary>
    protected bool initialized = false;
    /// <summary>
    /// True while the default graphic is shown.
    /// </summary>
    private bool setToDefault = false;

    protected virtual void Awake()
    {
        if (!initialized)
        {
            HideGraphics();
        }
    }

    protected void HideGraphics()
    {
        if (this.thumbnailDisplay)
        {
            thumbnailDisplay.enabled = false;
        }

        if (this.imageDisplay)
        {
            imageDisplay.enabled = false;
        }

        if (this.spriteDisplay)
        {
            spriteDisplay.enabled = false;
        }
    }

    public virtual void Load(SharedLogicUtils.source.DataTypes.ItemData itemData, Action<bool> onComplete = null) {
        this.Load( itemData.clientId, onComplete );
	}

    public virtual void Load( string assetId, Action<bool> onComplete = null ) {

        // Skip if we already have this image selected
        if( assetId == this.loadedBundleName ) {
            // Returns without reloading or storing the callback.
            onComplete?.Invoke(true);
            return;
        }


        initialized = true;
        // Shows the default graphic before the new load starts.
        SetDefaultTexture();

        this.onLoadCompleteCallback = onComplete;

        string suffix = useUnderscoreThumbnailSeparator ? "_t" : "-t";
        // Id "sword01" becomes "sword01-t", or "sword01_t" with the underscore separator.
        StartLoad( this.loadFullImage ? assetId : assetId + suffix );
    }

	protected override IEnumerator OnLoadComplete( string loadedAssetName ) {
        try {
            // Load the texture at maximum size
            var tex = AssetBundleManager.instance.LoadAssetFromAssetBundle<Texture2D>(loadedAssetName, loadedAssetName);
            SetTexture(tex);
        }
        catch(SystemException) {
            OnLoadFailure(loadedBundleName);
            yield break;
        }

        this.onLoadCompleteCallback?.Invoke(true);
    }

    protected void SetTexture(Texture2D texture)
    {
        if (this.thumbnailDisplay)
        {
            thumbnailDisplay.texture = texture;
            thumbnailDisplay.enabled = true;
        }

        if (this.imageDisplay)
        {
            // Image sprite has a bottom-left pivot. The SpriteRenderer sprite below is centred and
            // uses pixels per unit equal to the texture height, so a 256 px tall texture is one
            // world unit tall.
            imageDisplay.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector3.zero);
            imageDisplay.enabled = true;
        }

        if (this.spriteDisplay)
        {
            spriteDisplay.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2( .5f, .5f ), texture.height);
            spriteDisplay.enabled = true;
        }

        // The real texture replaces any default.
        this.setToDefault = false;
    }

	protected override void OnLoadFailure( string failedLoadedBundleName ) {
        this.onLoadCompleteCallback?.Invoke(false);
	}

	/// <summary>
	/// Hides every assigned display after clearing its content.
	/// </summary>
	protected override void CleanUpGraphic( string unloadedBundleName ) {
        if (this.thumbnailDisplay)
        {
            thumbnailDisplay.texture = null;
            thumbnailDisplay.enabled = false;
        }

        if (this.imageDisplay != null)
        {
            imageDisplay.sprite = null;
            imageDisplay.enabled = false;
        }

        if (this.spriteDisplay != null)
        {
            spriteDisplay.sprite = null;
            spriteDisplay.enabled = false;
        }

        this.setToDefault = false;
	}

    private void SetDefaultTexture()
    {
        // Nothing changes when defaults are turned off or ResourceManager is missing.
        if (!displayDefaultImageUntilLoaded || ResourceManager.instance == null)
        {
            return;
        }

        if (this.thumbnailDisplay)
        {
            thumbnailDisplay.texture = ResourceManager.instance._defaultItemTexture;
            thumbnailDisplay.enabled = true;
        }

        if (this.imageDisplay)
        {
            imageDisplay.sprite = ResourceManager.instance._defaultItemSprite;
            imageDisplay.enabled = true;
        }

        if (this.spriteDisplay)
        {
            spriteDisplay.sprite = ResourceManager.instance._defaultItemSprite;
            spriteDisplay.enabled = true;
        }

        setToDefault = true;
    }
}
