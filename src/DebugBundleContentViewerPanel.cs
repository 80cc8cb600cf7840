/*
 * Debug panel that lists the textures or sprites of the asset bundle selected in the validator
 * screen as image tiles, over a background whose color can be cycled. On show it reads that
 * selection: with no selection it shows a message, with an unloaded bundle a message and a load
 * button, and otherwise the current mode. Loading runs as a coroutine through the asset bundle
 * manager while a progress message re-reads a getter each frame. When loading ends, the panel is
 * cleared and rendered again, which then finds the loaded bundle. currentBundle is set during
 * rendering and is what the header mode buttons read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.NetworkSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class DebugBundleContentViewerPanel : DebugLayoverPanel
{
    private enum BG_Color
    {
        WHITE = 0,
        BLACK,
        MAGENTA,
        NUM_COLORS
    }

    private enum DisplayMode
    {
        Textures = 0,
        Sprites
    }

    private Dictionary<BG_Color, Color> bgColorMap = new Dictionary<BG_Color, Color>()
    {
        {BG_Color.WHITE, Color.white},
        {BG_Color.BLACK, Color.black},
        {BG_Color.MAGENTA, Color.magenta},
        {BG_Color.NUM_COLORS, Color.green},
    };

    private DisplayMode currDisplayMode = DisplayMode.Textures;
    private BG_Color currColor = BG_Color.WHITE;

    private string loadedBundleName = "no load started";
    private float loadProgress;

    /// <summary>
    /// Image whose color the BG Color header button changes; it has to be assigned in the
    /// inspector.
    /// </summary>
    [SerializeField]
    private Image panelBG;

    private AssetBundleValidatorScreen bundleExplorer;
    private AssetBundle currentBundle;

    /// <summary>
    /// Built anew on each enumeration. The mode buttons render at once but never write
    /// currDisplayMode, so a later rebuild renders whatever currDisplayMode holds.
    /// </summary>
    public override IEnumerable<DebugLayoverUiElementSetup> HeaderUtilities
    {
        get
        {
            yield return new DebugUtilityButton.SetupParams("BG Color", CycleBackgroundColor);
            yield return new DebugUtilityButton.SetupParams("Textures", () => ShowContentsForMode(DisplayMode.Textures));
            yield return new DebugUtilityButton.SetupParams("Sprites", () => ShowContentsForMode(DisplayMode.Sprites));
        }
    }

    private void CycleBackgroundColor()
    {
        // Pre-increments and wraps modulo NUM_COLORS (3): WHITE 0 → BLACK 1 → MAGENTA 2 → 3 % 3 =
        // 0, back to WHITE.
        currColor = (BG_Color) ((int)(++currColor) % (int)(BG_Color.NUM_COLORS));
        panelBG.color = bgColorMap[currColor];
    }

    protected override void Initialize_Custom(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup)
    {
        // Does not call the base override, so ParentNavigator stays unset for this panel; the
        // validator screen is looked up once here and read on every render.
        bundleExplorer = layover.Navigation.GetScreen<AssetBundleValidatorScreen>();
    }

    protected override void Show_Custom()
    {
        RenderPanelContents();
    }

    private void RenderPanelContents()
    {
        AssetBundleObject selectedBundleObject = bundleExplorer.SelectedBundle;

        if (selectedBundleObject == null)
        {
            SpawnUiElementToGroup(DebugMessage.SetupParams.CreateStaticInfoMessage("No bundle was selected from Asset Bundle Explorer."));
            return;
        }

        // Stored so the header mode buttons, which call ShowContentsForMode directly, can reach
        // the bundle; Unity's bool conversion below treats an unloaded or destroyed bundle as
        // missing.
        currentBundle = bundleExplorer.SelectedBundle.GetAssetBundle();

        if (!currentBundle)
        {
            SpawnUiElementToGroup(DebugMessage.SetupParams.CreateStaticInfoMessage($"Bundle {selectedBundleObject.bundleName} is not loaded."));
            // The lambda captures this bundle's name, so the button loads it even if the selection
            // changes later.
            SpawnUiElementToGroup(DebugLayoverButton.SetupParams.CreateForUtil("Load Bundle", () => LoadBundle(selectedBundleObject.bundleName)));

            return;
        }

        ShowContentsForMode(currDisplayMode);
    }

    private void LoadBundle(string name)
    {
        // Already loaded: a rebuild is enough, because RenderPanelContents fetches the bundle
        // again from the selection.
        if (AssetBundleManager.instance.IsAssetBundleLoaded(name))
        {
            ClearAndRebuildPanel();
            return;
        }

        // Reset before the message is spawned so it never shows the previous load's percentage.
        loadProgress = 0;
        loadedBundleName = name;

        //display progress
        CleanupPooledUiElements();
        // The dynamic message keeps LoadProgressMessage as its getter; TrackBundleLoadProgress
        // asks it to refresh its text every frame.
        SpawnUiElementToGroup(DebugMessage.SetupParams.CreateDynamicInfoMessage(LoadProgressMessage));

        // TrackBundleLoadProgress is handed over as the progress delegate, and that coroutine ends
        // by rebuilding the panel.
        StartCoroutine(AssetBundleManager.instance.LoadAssetBundle(
            new AssetBundleManager.LoadParams
            {
                bundleName = name,
                bundleKey = "DebugContentViewer",
                keepAlive = false,
                progressDelegate = TrackBundleLoadProgress
            }));
    }

    /// <summary>
    /// The P format multiplies by 100 and appends a percent sign, e.g. 0.42 shows as 42.00 % in the
    /// invariant culture.
    /// </summary>
    private string LoadProgressMessage() => $"Loading bundle '{loadedBundleName}': {loadProgress:P}";

    /// <summary>
    /// Polls once per frame until progress reaches 1. A throwing CurrentProgress counts as
    /// finished, so an error state ends the loop instead of keeping it running.
    /// </summary>
    IEnumerator TrackBundleLoadProgress(RestProgress progress)
    {
        // Very confusing, but we have to inject the default error state if our progress is null
        while (progress != null && loadProgress < 1f)
        {
            try
            {
                loadProgress = progress.CurrentProgress;
            }
            catch (Exception)
            {
                loadProgress = 1;
            }

            // Update our existing progress message element
            ExecuteActionOnUiElementsOfType<DebugMessage>(msg => msg.UpdateTextWithMessageGetter());

            yield return null;
        }

        // One more frame, then a rebuild that removes the progress message and shows the contents,
        // or the not-loaded message and load button again if the bundle still isn't loaded.
        yield return null;
        ClearAndRebuildPanel();
    }

    private void ClearAndRebuildPanel()
    {
        CleanupPooledUiElements();
        RenderPanelContents();
    }

    /// <summary>
    /// The header buttons call this directly; a missing bundle rebuilds the panel through
    /// RenderPanelContents, which shows the matching message.
    /// </summary>
    private void ShowContentsForMode(DisplayMode mode)
    {
        if (!currentBundle)
        {
            ClearAndRebuildPanel();
            return;
        }

        switch (mode)
        {
            case DisplayMode.Textures:
                ShowTextureContents(currentBundle);
                break;
            case DisplayMode.Sprites:
                ShowSpriteContents(currentBundle);
                break;
        }
    }

    private void ShowTextureContents(AssetBundle bundle)
    {
        CleanupPooledUiElements();

        // LoadAllAssets<Texture> also returns Texture subclasses such as Texture2D; the cleanup
        // above makes repeated mode clicks replace the tiles instead of adding to them.
        var textureArray = bundle.LoadAllAssets<Texture>();
        if (textureArray == null || textureArray.Length == 0)
        {
            SpawnUiElementToGroup(
                DebugMessage.SetupParams.CreateStaticInfoMessage(
                    $"No assets of type Texture found in bundle {bundle.name}"));
            return;
        }

        // Select is lazy; SpawnUiElementsToGroup enumerates it once and rebuilds the layout a
        // single time at the end.
        var uiContentsSetup = textureArray.Select(tex => new DebugImageDisplay.SetupParams(tex.name, tex));
        SpawnUiElementsToGroup(uiContentsSetup);
    }

    private void ShowSpriteContents(AssetBundle bundle)
    {
        CleanupPooledUiElements();

        // Sprites use the same image tile as textures, labelled with the sprite's name.
        var spriteArray = bundle.LoadAllAssets<Sprite>();
        if (spriteArray == null || spriteArray.Length == 0)
        {
            SpawnUiElementToGroup(
                DebugMessage.SetupParams.CreateStaticInfoMessage(
                    $"No assets of type Sprite found in bundle {bundle.name}"));
            return;
        }

        var uiContentsSetup = spriteArray.Select(sprite => new DebugImageDisplay.SetupParams(sprite.name, sprite));
        CleanupPooledUiElements();
        SpawnUiElementsToGroup(uiContentsSetup);
    }
}
