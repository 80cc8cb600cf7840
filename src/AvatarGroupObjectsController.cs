/*
 * Drives the avatar customization drawer's color panels: skin tone, eye and hair swatch lists, the
 * hair and glasses color sliders, and the face, glasses, pose and catch phrase tabs. Initialize
 * caches UI references and layout heights, then starts a coroutine that builds one toggle per
 * available customization, gives each a texture from an asset bundle and preselects what is
 * equipped. Activate opens one customization type by shrinking the main scroll rect and showing
 * its panels, and DeActivateAll hides them all. Callbacks sample gradient colors, apply them to
 * the avatar and record hyphen-joined id strings, which CloseList saves when a dirty flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;
using CheckedManager = ManagerSingleton<AvatarManager>;


/// <summary>
/// Holds the drawer's UI references and the color state shared by all callbacks. The panel
/// dictionary and slider fields are usable only after Initialize, and the slider listeners exist
/// only once the load coroutine reaches its hair and glasses steps. SetGender must run before
/// Initialize and before InitializeFromGenderSwap, because GetGenderColorID reads its flag to pick
/// the male or female panel.
/// </summary>
public class AvatarGroupObjectsController : MonoBehaviour
{
    /// <summary>
    /// Maps a color group id to its panel object and to the ScrollRect whose content receives that
    /// group's swatch toggles. Initialize fills five entries (Hair, SkinToneF, EyesF, SkinToneM,
    /// EyesM), so indexing with None or any other id throws KeyNotFoundException.
    /// </summary>
    [SerializeField]
    private Dictionary<ColorGroupID, ColorGroupObjects> _colorGroupObjectDict = new Dictionary<ColorGroupID, ColorGroupObjects>();
    // maintain toggle dicts just cause i am lazy not to implement the revert functionality on load
    private Dictionary<string, string> _skinToneMaleToggleDictList = new Dictionary<string, string>();
    private Dictionary<string, string> _eyesMaleToggleDictList = new Dictionary<string, string>();
    private Dictionary<string, string> _skinToneFemaleToggleDictList = new Dictionary<string, string>();
    private Dictionary<string, string> _eyesFemaleToggleDictList = new Dictionary<string, string>();
    /// <summary>
    /// For each hair swatch id, holds the gradient texture shown behind the hair slider and the
    /// slider position last used with that swatch. OnProcessHairColorSlider writes the position of
    /// the current entry, so selecting a swatch again restores where its slider was left.
    /// </summary>
    private Dictionary<string, SliderColorGroupObjects> _hairSliderGradientDictList = new Dictionary<string, SliderColorGroupObjects>();
    
    // lists for verification against available customizations
    private List<string> _skinToneMaleGlobalList = new List<string>();
    /// <summary>
    /// Each global list is replaced in IE_LoadColorReferences by the ids the avatar manager reports
    /// for one group constant, and one toggle is built per entry.
    /// </summary>
    private List<string> _eyesMaleGlobalList = new List<string>();
    private List<string> _skinToneFemaleGlobalList = new List<string>();
    private List<string> _eyesFemaleGlobalList = new List<string>();
    /// <summary>
    /// Hair entries are used as toggle names and as keys of _hairSliderGradientDictList, and the
    /// loaders read index 1 after splitting on '-', so an entry without a hyphen throws
    /// IndexOutOfRangeException there.
    /// </summary>
    private List<string> _hairGlobalList = new List<string>();

    /// <summary>
    /// Set in Initialize; used to reset and save on close, to change its state and to select pose
    /// and catch phrase categories.
    /// </summary>
    private HUBProfileController _hubProfileController;

    // color groups
    private const string SkintoneFCustomizationGroup = "skintone_f";
    /// <summary>
    /// Group names passed to GetAvailableAvatarCustomizationsForGroup; each returns the id list for
    /// one panel.
    /// </summary>
    private const string SkintoneMCustomizationGroup = "skintone_m";
    private const string EyesFCustomizationGroup = "eyes_f";
    private const string EyesMCustomizationGroup = "eyes_m";
    private const string HairColorsCustomizationGroup = "hair_colors";

    /// <summary>
    /// Common parent of the color panels; Activate shows it for skin tone, glasses and hair, and
    /// DeActivateAll hides it.
    /// </summary>
    [SerializeField]
    private GameObject _colorGroupObject;
    [SerializeField]
    private GameObject _hairColorObject;
    [SerializeField]
    private GameObject _skinToneFColorObject;
    [SerializeField]
    private GameObject _skinToneMColorObject;
    [SerializeField]
    private GameObject _eyesFColorObject;
    [SerializeField]
    private GameObject _eyesMColorObject;
    [SerializeField]
    private GameObject _glassesFrameColorObject;
    [SerializeField]
    private GameObject _glassesLensesColorObject;
    /// <summary>
    /// Hair slider panel; Initialize looks for a child named "Slider" holding "Handle" and "Image"
    /// children.
    /// </summary>
    [SerializeField]
    private GameObject _sliderColorObject;
    [SerializeField]
    private GameObject _colorSelectGroupObject;
    private GameObject _currentActiveColorGroup;
    private Image _colorHairSliderKnobImage;
    /// <summary>
    /// The sample textures are read with Texture2D.GetPixel, which needs a readable texture. The
    /// hair one is fetched again from the background RawImage whenever the hair swatch changes.
    /// </summary>
    private Texture2D _colorHairSliderSampleTexture;
    private Texture2D _frameColorSliderSampleTexture;
    private Texture2D _lensesColorSliderSampleTexture;
    private Texture2D _lensesAlphaSliderSampleTexture;
    private RawImage _colorHairBackgroundImage;
    private Slider _colorHairSlider;
    /// <summary>
    /// Recomputed by Activate from whichever panel is being opened, so it only holds the height of
    /// the last color panel shown.
    /// </summary>
    private float _colorSelectHeight;
    private float _colorSliderHight;

    /// <summary>
    /// Tab strip heights cached once in Initialize and subtracted from the scroll rect's top offset
    /// by Activate and the glasses tab callbacks.
    /// </summary>
    private float _faceTabSelectHeight;
    private float _phraseTabSelectHeight;
    private float _posesTabSelectHeight;
    private float _glassesTabSelectHeight;

    // glasses
    private float _glassesFramesHeight;
    private float _glassesLensesHeight;

    private Slider _framesColorSlider;
    private Slider _lensesColorSlider;
    private Slider _lensesAlphaSlider;
    /// <summary>
    /// Last slider positions, written by the slider handlers and serialized by
    /// GlassesUiToGlassesID; the alpha value also becomes the alpha of the lens color.
    /// </summary>
    private float _framesColorSliderValue;
    private float _lensesColorSliderValue;
    private float _lensesAlphaSliderValue;
    private Image _frameColorSliderKnob;
    private Image _lensesColorSliderKnob;
    private Image _lensesAlphaSliderKnob;

    [SerializeField]
    private GameObject _closeListGameObject;

    // bottom close bar
    private Button _closeListButton;
    
    [SerializeField]
    private GameObject _mainScrollRectGameObject;
    private RectTransform _mainScrollRectTransform;
    
    [SerializeField]
    private GameObject _faceSelectorGameObject;
    [SerializeField]
    private GameObject _catchPhraseSelectorGameObject;
    [SerializeField]
    private GameObject _glassesSelectorGameObject;
    [SerializeField]
    private GameObject _posesSelectorGameObject;
    [SerializeField]
    private GameObject _swapGenderGameObject;
    [SerializeField]
    private GameObject _zoomGameObject;
    /// <summary>
    /// Top offset (offsetMax.y) of the main scroll rect captured in Initialize; every layout change
    /// subtracts panel heights from this baseline rather than from the current offset.
    /// </summary>
    private float _originalScrollRectOffset;

    [SerializeField]
    private GameObject _togglePrefab;

    [SerializeField]
    private GameObject _currencyDisplayGO = null; 

    [SerializeField]
    private bool _isLandscape = false;

    // initial state
    private bool _isMaleLoaded = false;

    // current states
    private bool _hairToggleSliderInitialized = false;

    // current color slider color id
    private string _currentHairColorSliderID;
    /// <summary>
    /// Last sampled colors, written by the slider handlers and the hair toggle and read when the
    /// saved id strings are built.
    /// </summary>
    private Color _currentHairColor;
    private Color _currentFramesColor;
    private Color _currentLensesColor;

    // check for dirty check to reduce un-necessary calls
    private bool _hasHairValueChanged;
    /// <summary>
    /// Set by the UpdateLocalOutfit methods and cleared by SaveHairColor or SaveGlassesColor, so
    /// SaveHairAndGlassesColorIfChanged writes only groups that changed since the last save.
    /// </summary>
    private bool _hasGlassesColorsChanged;

    /// <summary>
    /// Tab toggles found by name in Initialize. Activate turns the first tab of a group on, which
    /// runs its callback only if that toggle was off.
    /// </summary>
    private Toggle _animVersusToggle;
    private Toggle _animVictoryToggle;

    private Toggle _faceToggle;
    private Toggle _eyesToggle;

    private Toggle _framesToggle;
    private Toggle _lensesToggle;

    private Toggle _catchPhraseIntroToggle;
    private Toggle _catchPhraseVictoryToggle;

    /// <summary>
    /// Both offsets of the main scroll rect from Initialize; the default case of Activate restores
    /// them.
    /// </summary>
    private Vector2 _originalScrollOffsetMax;
    private Vector2 _originalScrollOffsetMin;

    /// <summary>
    /// Only stores the flag; panels already built are not rebuilt here, that happens in
    /// InitializeFromGenderSwap.
    /// </summary>
    public void SetGender(bool isMale) 
    {
        _isMaleLoaded = isMale;
    }

    /// <summary>
    /// Refreshes glasses sliders, then skin and eye toggles, then hair from the equipped items. The
    /// female ids passed here are mapped to the current gender's panel by GetGenderColorID. Needs
    /// the load coroutine to have finished, since it reuses toggles and slider entries built there.
    /// </summary>
    public void InitializeFromGenderSwap() 
    {
        InitializeGlassesInfoFromGenderSwap();
        InitializeTogglesFromGenderSwap(SharedSDKUtils.AvatarCustomizationType.SkinToneF, ColorGroupID.SkinToneF, OnFaceColorToggle);
        InitializeTogglesFromGenderSwap(SharedSDKUtils.AvatarCustomizationType.EyesF, ColorGroupID.EyesF, OnEyesColorToggle);
        InitializeHairInfoFromGenderSwap();
    }

    /// <summary>
    /// Maps a skin or eye id of either gender to the one for the loaded gender, keeps Hair and
    /// returns None for anything else. Example: with the male flag set, EyesF and EyesM both give
    /// EyesM.
    /// </summary>
    public ColorGroupID GetGenderColorID(ColorGroupID id) 
    {
        var newId = ColorGroupID.None;
        switch (id) 
        {
            case ColorGroupID.SkinToneF:
            case ColorGroupID.SkinToneM: 
                newId = _isMaleLoaded ? ColorGroupID.SkinToneM : ColorGroupID.SkinToneF;
                break;
            case ColorGroupID.EyesF:
            case ColorGroupID.EyesM: 
                newId = _isMaleLoaded ? ColorGroupID.EyesM : ColorGroupID.EyesF;
                break;
            case ColorGroupID.Hair: 
                newId = ColorGroupID.Hair;
                break;
        }

        return newId;
    }

    /// <summary>
    /// Must run once before Activate: it wires UI references, measures layout heights and starts
    /// the swatch loading coroutine, which finishes later.
    /// </summary>
    public void Initialize(HUBProfileController hubProfileController) 
    {
        _hubProfileController = hubProfileController;

        // Initialize ColorGroup Objects
        ColorGroupObjects cgo;
        // Each panel's ScrollRect is the first one found under it; swatch toggles are later
        // parented to its content.
        cgo = new ColorGroupObjects(_hairColorObject, _hairColorObject.GetComponentInChildren<ScrollRect>());
        _colorGroupObjectDict[ColorGroupID.Hair] = cgo;

        cgo = new ColorGroupObjects(_skinToneFColorObject, _skinToneFColorObject.GetComponentInChildren<ScrollRect>());
        _colorGroupObjectDict[ColorGroupID.SkinToneF] = cgo;
        
        cgo = new ColorGroupObjects(_eyesFColorObject, _eyesFColorObject.GetComponentInChildren<ScrollRect>());
        _colorGroupObjectDict[ColorGroupID.EyesF] = cgo;

        cgo = new ColorGroupObjects(_skinToneMColorObject, _skinToneMColorObject.GetComponentInChildren<ScrollRect>());
        _colorGroupObjectDict[ColorGroupID.SkinToneM] = cgo;
        
        cgo = new ColorGroupObjects(_eyesMColorObject, _eyesMColorObject.GetComponentInChildren<ScrollRect>());
        _colorGroupObjectDict[ColorGroupID.EyesM] = cgo;

        // In landscape the close button comes from the serialized object; it is hooked to
        // CloseList only if a Button child exists.
        if (_isLandscape) 
        {
            _closeListButton = _closeListGameObject.GetComponentInChildren<Button>();
            if (_closeListButton) 
            {
                _closeListButton.onClick.AddListener(CloseList);
            }
        } 
        else 
        {
            // in landscape portrait mode the close list is on another view ;)
            _closeListGameObject = CheckedManager.instance._hubProfileScreenController.GetCustomizationHUD();

            // In portrait the serialized close object is replaced by the HUD from the profile
            // screen controller, and its close control is switched on here; Activate switches it
            // off again and DeActivateAll back on.
            _closeListButton = _closeListGameObject.GetComponentInChildren<Button>();
            
            if (_closeListButton) 
            {
                _closeListButton.onClick.AddListener(CloseList);
                CheckedManager.instance._hubProfileScreenController.ToggleCustomizationClose(true);
            }
        }

        _mainScrollRectTransform = _mainScrollRectGameObject.GetComponent<RectTransform>();
        // Captured before any Activate call so that these values are the untouched layout
        // baseline.
        _originalScrollRectOffset = _mainScrollRectTransform.offsetMax.y;

        _originalScrollOffsetMax = _mainScrollRectTransform.offsetMax;
        _originalScrollOffsetMin = _mainScrollRectTransform.offsetMin;

        // color object y size differs per color swatch type 
        _colorSelectHeight = _colorGroupObjectDict[ColorGroupID.Hair]._localGameObject.GetComponent<RectTransform>().rect.height;
        _colorSliderHight = _sliderColorObject.GetComponent<RectTransform>().rect.height;

        // get tab group y sizes
        _faceTabSelectHeight = _faceSelectorGameObject.GetComponent<RectTransform>().rect.height;
        _phraseTabSelectHeight = _catchPhraseSelectorGameObject.GetComponent<RectTransform>().rect.height;
        _glassesTabSelectHeight = _glassesSelectorGameObject.GetComponent<RectTransform>().rect.height;
        if (_isLandscape) 
        {
            // In landscape the frames height is the sum of the absolute top and bottom offsets
            // instead of the rect height.
            _glassesFramesHeight = Mathf.Abs(_glassesFrameColorObject.GetComponent<RectTransform>().offsetMax.y) + Mathf.Abs(_glassesFrameColorObject.GetComponent<RectTransform>().offsetMin.y);
        } 
        else 
        {
            _glassesFramesHeight = _glassesFrameColorObject.GetComponent<RectTransform>().rect.height;
        }
        _glassesLensesHeight = Mathf.Abs(_glassesLensesColorObject.GetComponent<RectTransform>().offsetMax.y) + Mathf.Abs(_glassesLensesColorObject.GetComponent<RectTransform>().offsetMin.y);
        _posesTabSelectHeight = _posesSelectorGameObject.GetComponent<RectTransform>().rect.height;

        // Intializing slider for hair color
        var hairSlider = _CoreUtils.FindChildByName(_sliderColorObject, "Slider");
        // Each slider block is skipped if its named child is missing, leaving that slider's fields
        // null. The cast gives GetPixel a Texture2D to read.
        if (hairSlider) 
        {
            _colorHairSliderKnobImage = _CoreUtils.FindChildByName(hairSlider, "Handle")?.GetComponent<Image>();
            _colorHairBackgroundImage = _CoreUtils.FindChildByName(hairSlider, "Image")?.GetComponent<RawImage>();

            _colorHairSlider = hairSlider.GetComponent<Slider>();

            // getting a reference texture to sample the color from
            _colorHairSliderSampleTexture = (Texture2D)_colorHairBackgroundImage.mainTexture;
        }

        // Intializing sliders for frame with texture references
        var framesColorSlider = _CoreUtils.FindChildByName(_glassesFrameColorObject, "ColorSlider");
        if (framesColorSlider) 
        {
            _framesColorSlider = framesColorSlider.GetComponent<Slider>();
            _frameColorSliderKnob = (Image)_framesColorSlider.targetGraphic;
            
            // The null-conditional stops at a missing "Image" child and leaves the sample texture
            // null.
            _frameColorSliderSampleTexture = (Texture2D)_CoreUtils.FindChildByName(framesColorSlider, "Image")?.GetComponent<RawImage>().mainTexture;
        }

        // Intializing sliders for lenses with texture references
        var lensesColorSlider = _CoreUtils.FindChildByName(_glassesLensesColorObject, "ColorSlider");
        if (lensesColorSlider) 
        {
            _lensesColorSlider = lensesColorSlider.GetComponent<Slider>();
            _lensesColorSliderKnob = (Image)_lensesColorSlider.targetGraphic;

            _lensesColorSliderSampleTexture = (Texture2D)_CoreUtils.FindChildByName(lensesColorSlider, "Image")?.GetComponent<RawImage>().mainTexture;
        }

        var lensesAlphaSlider = _CoreUtils.FindChildByName(_glassesLensesColorObject, "AlphaSlider");
        if (lensesAlphaSlider) 
        {
            _lensesAlphaSlider = lensesAlphaSlider.GetComponent<Slider>();
            _lensesAlphaSliderKnob = (Image)_lensesAlphaSlider.targetGraphic;

            _lensesAlphaSliderSampleTexture = (Texture2D)_CoreUtils.FindChildByName(lensesAlphaSlider, "Image")?.GetComponent<RawImage>().mainTexture;
        }

        // Setup Tabs, somehow nested toggle groups didn't work, so doing it refer to the objects explicitly.
        _faceToggle = AssignUIToggleElement(_faceSelectorGameObject, "Face", OnFaceSelected);
        _eyesToggle = AssignUIToggleElement(_faceSelectorGameObject, "Eyes", OnEyesSelected);

        _framesToggle = AssignUIToggleElement(_glassesSelectorGameObject, "Frames", OnFramesSelected);
        _lensesToggle = AssignUIToggleElement(_glassesSelectorGameObject, "Lenses", OnLensesSelected);

        // Poses and catch phrases both look up children named "Intro" and "Victory", each inside
        // its own selector object.
        _animVersusToggle = AssignUIToggleElement(_posesSelectorGameObject, "Intro", OnVersusSelected);
        _animVictoryToggle = AssignUIToggleElement(_posesSelectorGameObject, "Victory", OnVictorySelected);

        _catchPhraseIntroToggle = AssignUIToggleElement(_catchPhraseSelectorGameObject, "Intro", OnCatchPhraseIntroSelected);
        _catchPhraseVictoryToggle = AssignUIToggleElement(_catchPhraseSelectorGameObject, "Victory", OnCatchPhraseVictorySelected);

        // Runs on a shared coroutine runner, not on this component, so Initialize returns before
        // any swatch exists.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadColorReferences());

        // Load male and female customizations as well as the currently equipped ones, 
        // and initialize the toggles and their colors.
    }

    /// <summary>
    /// Returns the texture of the RawImage on the named child, or null when the child or its
    /// RawImage is missing.
    /// </summary>
    private Texture2D GetComponentImage(GameObject togGO, string id) 
    {
        var anImage = _CoreUtils.FindChildByName(togGO, id);
        if (anImage) 
        {
            var anRawImage = anImage.GetComponent<RawImage>();
            if (anRawImage) 
            {
                return (Texture2D)anRawImage.texture;
            }
        }
        return null;
    }

    /// <summary>
    /// The id serves as bundle key, bundle name and asset name alike. Example: id "a-1-t" loads
    /// bundle "a-1-t" and its asset "a-1-t", then puts that texture on the toggle's "ColorImage"
    /// child. keepAlive is false unless given.
    /// </summary>
    public IEnumerator IE_LoadColorSwatchBundle(string id, GameObject togGO, bool kAlive = false) 
    {
        string bundleKey = id;
        yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams
        {
            bundleKey = bundleKey,
            bundleName = bundleKey,
            keepAlive = kAlive
        });

        // When the bundle did not load nothing happens and the swatch keeps the prefab's texture.
        var bundle = AssetBundleManager.instance.GetLoadedAssetBundle(bundleKey);
        if (bundle != null) 
        {
            AssetBundleManager.AssetRequest<Texture> assetTexture = new AssetBundleManager.AssetRequest<Texture>
            {
                bundleName = bundleKey,
                assetName = bundleKey
            };

            yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(assetTexture);

            // Each lookup below is checked, so a missing asset, child or RawImage leaves the
            // swatch unchanged.
            if (assetTexture.asset) 
            {
                GameObject colorImage = _CoreUtils.FindChildByName(togGO, "ColorImage");
                if (colorImage) 
                {
                    var rawImage = colorImage.GetComponent<RawImage>();
                    if (rawImage) 
                    {
                        rawImage.texture = assetTexture.asset;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches the id lists for all five groups, then builds male and female skin and eye lists,
    /// hair, and finally the glasses sliders, each step waiting for the previous one to finish.
    /// </summary>
    private IEnumerator IE_LoadColorReferences() 
    {
        // if _isMaleLoaded, still load everything, otherwise highlight the correct tab folder
        _skinToneFemaleGlobalList = CheckedManager.instance.GetAvailableAvatarCustomizationsForGroup(SkintoneFCustomizationGroup);
        _skinToneMaleGlobalList = CheckedManager.instance.GetAvailableAvatarCustomizationsForGroup(SkintoneMCustomizationGroup);
        _eyesFemaleGlobalList = CheckedManager.instance.GetAvailableAvatarCustomizationsForGroup(EyesFCustomizationGroup);
        _eyesMaleGlobalList = CheckedManager.instance.GetAvailableAvatarCustomizationsForGroup(EyesMCustomizationGroup);
        _hairGlobalList = CheckedManager.instance.GetAvailableAvatarCustomizationsForGroup(HairColorsCustomizationGroup);

        // pre-load, so that toggles actually have colors when we open the drawer
        yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadToggleLists(_skinToneMaleGlobalList, ColorGroupID.SkinToneM, SharedSDKUtils.AvatarCustomizationType.SkinToneF, OnFaceColorToggle, _isMaleLoaded));
        // Both genders read the SkinToneF or EyesF equipped value; the last argument is what
        // limits preselection to the panel of the loaded gender.
        yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadToggleLists(_skinToneFemaleGlobalList, ColorGroupID.SkinToneF, SharedSDKUtils.AvatarCustomizationType.SkinToneF, OnFaceColorToggle, !_isMaleLoaded));
        yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadToggleLists(_eyesMaleGlobalList, ColorGroupID.EyesM, SharedSDKUtils.AvatarCustomizationType.EyesF, OnEyesColorToggle, _isMaleLoaded));
        yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadToggleLists(_eyesFemaleGlobalList, ColorGroupID.EyesF, SharedSDKUtils.AvatarCustomizationType.EyesF, OnEyesColorToggle, !_isMaleLoaded));
        // Hair and glasses run last and attach the slider listeners, so slider moves before then
        // reach none of the handlers.
        yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadHairToggleLists(_hairGlobalList, ColorGroupID.Hair, SharedSDKUtils.AvatarCustomizationType.HairColor, OnHairColorToggle));
        yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadGlassesInfo(SharedSDKUtils.AvatarCustomizationType.GlassesColor));
    }

    /// <summary>
    /// Builds one swatch toggle per list entry, waits for its texture bundle, and registers it in
    /// the group's panel. A toggle starts on only when evaluateOn is true and its second '-'
    /// segment equals the equipped item's.
    /// </summary>
    private IEnumerator IE_LoadToggleLists(List<string> list, ColorGroupID cID, SharedSDKUtils.AvatarCustomizationType aType, UnityEngine.Events.UnityAction<Toggle> onAction, bool evaluateOn) 
    {
        bool setToggleOn = false;
        
        // these toggle lists are allways available through loading as there's a default initialization of them
        string currentItem = CheckedManager.instance.GetPlayerCustomization(aType);
        // A null or empty equipped value gives an empty array, and the length check below then
        // preselects nothing.
        var currentItemSplit = !string.IsNullOrEmpty(currentItem) ? currentItem.Split('-') : new string[0];

        for (int i = 0; i < list.Count; ++i) 
        {
            setToggleOn = false;
            // The "-t" suffix names both the toggle and its texture bundle; the face and eye
            // callbacks read the toggle name back.
            var cId = list[i] + "-t";
            var togGO = CreateColorToggleSwatch(cId);
            yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadColorSwatchBundle(cId, togGO));

            var listSplit = list[i].Split('-');
            // Example: entry "x-02" and equipped "y-02" split to "02" at index 1 on both sides, so
            // that toggle starts on; equipped "y" alone has one segment and matches nothing.
            if (evaluateOn && currentItemSplit.Length > 1 && listSplit[1] == currentItemSplit[1]) 
            {
                setToggleOn = true;
            }
            
            AssignAndRegisterUIToggleElement(_colorGroupObjectDict[cID]._localScrollRect, _colorGroupObjectDict[cID]._localGameObject, togGO, list[i], onAction, setToggleOn);
        }
    }

    /// <summary>
    /// Builds hair toggles like IE_LoadToggleLists, but also records a slider entry per swatch and
    /// then restores the hair slider to the equipped value.
    /// </summary>
    private IEnumerator IE_LoadHairToggleLists(List<string> list, ColorGroupID cID, SharedSDKUtils.AvatarCustomizationType aType, UnityEngine.Events.UnityAction<Toggle> onAction) 
    {        
        var currentItem = CheckedManager.instance.GetPlayerAvatarEquippedItem(aType);
        // Saved hair ids are built by HairUiToHairID as r-g-b-swatch-value. Example:
        // "0.5-0.4-0.3-hair_colors_001-001-0.7" splits into six parts: r, g, b, "hair_colors_001",
        // "001", "0.7". Fewer than six parts means the default swatch and position 0.5.
        var currentItemSplit = currentItem.Split('-');
        var properStructure = currentItemSplit.Length >= 6;
        bool setToggleOn = false;

        for (int i = 0; i < list.Count; ++i) 
        {
            setToggleOn = false;
            string tID = list[i];
            var togGO = CreateColorToggleSwatch(tID);
            // hair toggles shouldn't need to be kept alive.
            yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadColorSwatchBundle(tID, togGO));

            var listSplit = list[i].Split('-');

            if (properStructure) 
            {
                // ugly, but works 
                if (listSplit[1] == currentItemSplit[4]) 
                {
                    setToggleOn = true;
                }

                // The matching swatch restores the equipped slider position clamped to 0..1,
                // others start at 0.5. Dictionary.Add throws ArgumentException if the same id
                // appears twice in the list.
                _hairSliderGradientDictList.Add(tID, new SliderColorGroupObjects(GetComponentImage(togGO, "ColorImage"), setToggleOn ? Mathf.Clamp01(float.Parse(currentItemSplit[5])) : 0.5f));
            } 
            else 
            {
                _hairSliderGradientDictList.Add(tID, new SliderColorGroupObjects(GetComponentImage(togGO, "ColorImage"), 0.5f));
            }
            
            AssignAndRegisterUIToggleElement(_colorGroupObjectDict[cID]._localScrollRect, _colorGroupObjectDict[cID]._localGameObject, togGO, list[i], onAction, setToggleOn);
        }

        // The swatch id is rebuilt from parts 3 and 4. Example above: "hair_colors_001" + "-" +
        // "001", slider value 0.7.
        _currentHairColorSliderID = properStructure ? currentItemSplit[3] + "-" + currentItemSplit[4] : "hair_colors_001-001";
        _colorHairSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[5])) : 0.5f;

        SliderColorGroupObjects hairSliderGroup;
        // The background texture is swapped only if the swatch id is a key of the dictionary, that
        // is, it appeared in the hair list.
        if (_hairSliderGradientDictList.TryGetValue(_currentHairColorSliderID, out hairSliderGroup)) 
        {
            _colorHairBackgroundImage.texture = hairSliderGroup._backgroundTexture;
        }

        // Re-read after the swap so the slider samples the gradient of the selected swatch.
        _colorHairSliderSampleTexture = (Texture2D)_colorHairBackgroundImage.mainTexture;
        // Run once by hand because assigning the value above happens before the listener exists;
        // it also calls UpdateLocalOutfitHairColor, so the hair dirty flag is set once loading
        // ends.
        OnProcessHairColorSlider(_colorHairSlider.value);
        _colorHairSlider.onValueChanged.AddListener(this.OnProcessHairColorSlider);
    }

    /// <summary>
    /// Saved glasses ids hold ten '-' parts from GlassesUiToGlassesID: frame r, g, b, frame slider,
    /// lens r, g, b, lens slider, alpha, alpha. Slider positions are read from parts 3, 7 and 9;
    /// fewer than ten parts gives defaults.
    /// </summary>
    private IEnumerator IE_LoadGlassesInfo(SharedSDKUtils.AvatarCustomizationType aType) 
    {
        var currentItem = CheckedManager.instance.GetPlayerAvatarEquippedItem(aType);
        var currentItemSplit = currentItem.Split('-');
        var properStructure = currentItemSplit.Length >= 10;

        // Example: part 3 "1.4" clamps to 1, so the frame slider sits at its right end; without
        // ten parts it sits at 0.5.
        _framesColorSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[3])) : 0.5f;
        OnProcessFrameColorSlider(_framesColorSlider.value);
        _framesColorSlider.onValueChanged.AddListener(this.OnProcessFrameColorSlider);

        // The lens color step reads the stored alpha value, which is only updated in the alpha
        // step that follows, so the alpha step decides the final lens alpha.
        _lensesColorSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[7])) : 1.0f;
        OnProcessLensesColorSlider(_lensesColorSlider.value);
        _lensesColorSlider.onValueChanged.AddListener(this.OnProcessLensesColorSlider);

        _lensesAlphaSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[9])) : 1.0f;
        OnProcessLensesAlphaSlider(_lensesAlphaSlider.value);
        _lensesAlphaSlider.onValueChanged.AddListener(this.OnProcessLensesAlphaSlider);

        // Yields one frame only so that this method can be awaited like the other loading steps.
        yield return null;
    }

    /// <summary>
    /// Maps the slider position to a pixel column and samples the texture's middle row. Example:
    /// width 256 and val 0.5 give column 128 and row height/2. The color tints the knob, is stored
    /// on the current swatch's entry, applied to the avatar and written to the outfit.
    /// </summary>
    private void OnProcessHairColorSlider(float val) 
    {
        // val goes from 0 to 1, so we can use scaling to grab the pixel relative to it's width 
        // and the Y can be fixed, pretty naive, but works on the current implementation ;)
        float sampleX = _colorHairSliderSampleTexture.width * val;
        Color sampleColor = _colorHairSliderSampleTexture.GetPixel((int)sampleX, _colorHairSliderSampleTexture.height / 2);
        _colorHairSliderKnobImage.color = sampleColor;
        SliderColorGroupObjects sgo;
        // Stores the position under the current swatch so that selecting it again in
        // OnHairColorToggle restores it.
        if (_hairSliderGradientDictList.TryGetValue(_currentHairColorSliderID, out sgo)) 
        {
            sgo._sliderValue = val;
        }
        CheckedManager.instance.ApplyHairColor(sampleColor);

        _currentHairColor = sampleColor;

        UpdateLocalOutfitHairColor();
    }

    /// <summary>
    /// Same sampling as the hair slider; the frame color is applied to the avatar and the outfit
    /// string is rebuilt.
    /// </summary>
    private void OnProcessFrameColorSlider(float val) 
    {
        float sampleX = _frameColorSliderSampleTexture.width * val;
        Color sampleColor = _frameColorSliderSampleTexture.GetPixel((int)sampleX, _frameColorSliderSampleTexture.height / 2);
        _frameColorSliderKnob.color = sampleColor;
        _framesColorSliderValue = val;

        CheckedManager.instance.ApplyGlassesFrameColor(sampleColor);

        _currentFramesColor = sampleColor;

        UpdateLocalOutfitGlassesColor();
    }

    private void OnProcessLensesColorSlider(float val) 
    {
        float sampleX = _lensesColorSliderSampleTexture.width * val;
        Color sampleColor = _lensesColorSliderSampleTexture.GetPixel((int)sampleX, _lensesColorSliderSampleTexture.height / 2);
        _lensesColorSliderKnob.color = sampleColor;
        _lensesColorSliderValue = val;

        // The lens color keeps the last alpha slider value, not the texture's alpha.
        CheckedManager.instance.ApplyGlassesLenseColor(new Color(sampleColor.r, sampleColor.g, sampleColor.b, _lensesAlphaSliderValue));

        _currentLensesColor = new Color(sampleColor.r, sampleColor.g, sampleColor.b, _lensesAlphaSliderValue);

        UpdateLocalOutfitGlassesColor();
    }

    /// <summary>
    /// The knob shows black at the chosen alpha; the lens color keeps its RGB and takes the new
    /// alpha.
    /// </summary>
    private void OnProcessLensesAlphaSlider(float val) 
    {
        _lensesAlphaSliderKnob.color = new Color(0f, 0f, 0f, val);
        _lensesAlphaSliderValue = val;

        // The avatar's RGB comes from the lens knob color, which OnProcessLensesColorSlider set to
        // the last sampled lens color.
        CheckedManager.instance.ApplyGlassesLenseColor(new Color(_lensesColorSliderKnob.color.r, _lensesColorSliderKnob.color.g, _lensesColorSliderKnob.color.b, val));

        _currentLensesColor = new Color(_currentLensesColor.r, _currentLensesColor.g, _currentLensesColor.b, val);
        
        UpdateLocalOutfitGlassesColor();
    }

    /// <summary>
    /// Instantiates the toggle prefab under this transform and names it with the id;
    /// AssignAndRegisterUIToggleElement later moves it into a panel's scroll content.
    /// </summary>
    private GameObject CreateColorToggleSwatch(string id) 
    {
        GameObject toggleObj = null;
        toggleObj = GameObject.Instantiate(_togglePrefab, transform);
        if (toggleObj) 
        {
            toggleObj.name = id;
        }

        return toggleObj;
    }

    // soft equip on toggle, hard equip to be done on editing client side
    public void Activate(SharedSDKUtils.AvatarCustomizationType aType) 
    {
        // Each case shows its panels and moves the scroll rect's top down from the baseline by
        // their height. Example: in portrait with baseline -100, hair panel 200 and slider 80,
        // hair sets offsetMax.y to -380. Any other type, including None, restores both original
        // offsets.
        switch (aType) 
        {
            case SharedSDKUtils.AvatarCustomizationType.SkinToneF:
                {
                    // The skin tone height is measured on the male panel whichever gender's panel
                    // is then shown.
                    _colorSelectHeight = _colorGroupObjectDict[ColorGroupID.SkinToneM]._localGameObject.GetComponent<RectTransform>().rect.height;
                    if (_isLandscape) 
                    {
                        _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - _colorSelectHeight);
                    } 
                    else 
                    {
                        _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_colorSelectHeight + _faceTabSelectHeight));
                    }

                    _colorGroupObject.SetActive(true);
                    _faceSelectorGameObject.SetActive(true);
                    // GetGenderColorID picks the male or female skin panel here.
                    _colorGroupObjectDict[GetGenderColorID(ColorGroupID.SkinToneF)]._localGameObject.SetActive(true);
                    _faceToggle.isOn = true;
                    break;
                }

            case SharedSDKUtils.AvatarCustomizationType.Glasses:
                {
                    if (_isLandscape) 
                    {
                        // In landscape the frames panel height is scaled by 1.1 before being
                        // subtracted.
                        _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_glassesFramesHeight * 1.1f));
                    } 
                    else 
                    {
                        _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_glassesTabSelectHeight + _glassesFramesHeight));
                    }

                    _colorGroupObject.SetActive(true);
                    _glassesSelectorGameObject.SetActive(true);
                    _glassesFrameColorObject.SetActive(true);
                    // Glasses always open on the frames tab; lenses stay hidden until the lenses
                    // tab is chosen.
                    _glassesLensesColorObject.SetActive(false);
                    _framesToggle.isOn = true;
                    break;
                }

            case SharedSDKUtils.AvatarCustomizationType.Hair: 
                {
                    _colorSelectHeight = _colorGroupObjectDict[ColorGroupID.Hair]._localGameObject.GetComponent<RectTransform>().rect.height;
                    if (_isLandscape) 
                    {
                        _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - _colorSelectHeight);
                    }
                    else 
                    {
                        _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_colorSelectHeight + _colorSliderHight));
                    }

                    _colorGroupObject.SetActive(true);
                    _sliderColorObject.SetActive(true);
                    _colorGroupObjectDict[ColorGroupID.Hair]._localGameObject.SetActive(true);
                    
                    break;
                }

            // Catch phrase and pose cases keep the current x offset instead of the original one
            // and do not show the color group parent.
            case SharedSDKUtils.AvatarCustomizationType.CatchPhraseIntro:
            case SharedSDKUtils.AvatarCustomizationType.CatchPhraseVictory:
                {
                    _mainScrollRectTransform.offsetMax = new Vector2(_mainScrollRectTransform.offsetMax.x, _originalScrollRectOffset - _phraseTabSelectHeight);
                    _catchPhraseSelectorGameObject.SetActive(true);
                    _catchPhraseIntroToggle.isOn = true;

                    break;
                }

            case SharedSDKUtils.AvatarCustomizationType.PoseIntro:
            case SharedSDKUtils.AvatarCustomizationType.PoseVictory:
                {
                    _mainScrollRectTransform.offsetMax = new Vector2(_mainScrollRectTransform.offsetMax.x, _originalScrollRectOffset - _posesTabSelectHeight);
                    _posesSelectorGameObject.SetActive(true);
                    _animVersusToggle.isOn = true;

                    break;
                }

            default:
                {
                    _mainScrollRectTransform.offsetMax = _originalScrollOffsetMax;
                    _mainScrollRectTransform.offsetMin = _originalScrollOffsetMin;
                    break;
                }
        }

        // In landscape the swap gender object shows only for None and the zoom object for every
        // other type.
        if (_isLandscape) 
        { 
            bool _validCustomizationType = aType == SharedSDKUtils.AvatarCustomizationType.None;

            if (_swapGenderGameObject)
            {
                _swapGenderGameObject.SetActive(_validCustomizationType);
            }
            if (_zoomGameObject)
            {
                _zoomGameObject.SetActive(!_validCustomizationType);
            }
        } 
        else 
        {
            // In portrait, opening any type hides the close control and swap gender and shows the
            // currency display; zoom stays visible except for catch phrases and poses. Passing
            // None changes none of these.
            if (aType != SharedSDKUtils.AvatarCustomizationType.None) 
            { 
                CheckedManager.instance._hubProfileScreenController.ToggleCustomizationClose(false);

                if (_swapGenderGameObject)
                {
                    _swapGenderGameObject.SetActive(false);
                }
                if(_currencyDisplayGO)
                {
                    _currencyDisplayGO.SetActive(true);
                }

                bool _validCustomizationType = aType == SharedSDKUtils.AvatarCustomizationType.CatchPhraseIntro || aType == SharedSDKUtils.AvatarCustomizationType.CatchPhraseVictory ||
                                                aType == SharedSDKUtils.AvatarCustomizationType.PoseIntro || aType == SharedSDKUtils.AvatarCustomizationType.PoseVictory;

                if (_zoomGameObject)
                {
                    _zoomGameObject.SetActive(!_validCustomizationType);
                }
            }
        }
    }

    /// <summary>
    /// Hides every color panel, tab strip and slider panel, resets color overrides in the avatar
    /// manager and shows swap gender again; in portrait it also brings back the close control and
    /// hides the currency display.
    /// </summary>
    public void DeActivateAll() 
    {
        foreach (KeyValuePair<ColorGroupID, ColorGroupObjects> colorGroup in _colorGroupObjectDict) 
        {
            colorGroup.Value._localGameObject.SetActive(false);
        }

        _faceSelectorGameObject.SetActive(false);
        _catchPhraseSelectorGameObject.SetActive(false);
        _sliderColorObject.SetActive(false);
        _glassesSelectorGameObject.SetActive(false);
        _glassesFrameColorObject.SetActive(false);
        _glassesLensesColorObject.SetActive(false);
        _posesSelectorGameObject.SetActive(false);

        if (!_isLandscape) {
            CheckedManager.instance._hubProfileScreenController.ToggleCustomizationClose(true);
            if (_currencyDisplayGO) {
                _currencyDisplayGO.SetActive(false);
            }
        }
        CheckedManager.instance.ResetColorOverrides();
        
        if (_swapGenderGameObject)
        {
            _swapGenderGameObject.SetActive(true);
        }

        // dis-activate this colorGroupObject
        _colorGroupObject.SetActive(false);
    }

    /// <summary>
    /// Order matters: profile items are reset, then hair and glasses colors are saved while the
    /// dirty flags still hold, then the state is set to -1 and panels are hidden, which also resets
    /// color overrides. In portrait customizations are saved last.
    /// </summary>
    public void CloseList()
    {   
        _hubProfileController.ResetFromClose();
        CheckedManager.instance.ResetProfileItemsForClose();
        SaveHairAndGlassesColorIfChanged();
        _hubProfileController.SetState(-1);
        DeActivateAll();

        if (!_isLandscape) {
            _hubProfileController.SaveCustomizations();
        }
    }

    /// <summary>
    /// Each group is saved only if its handler ran since the last save.
    /// </summary>
    public void SaveHairAndGlassesColorIfChanged()
    {
        if (_hasHairValueChanged)
        {
            SaveHairColor();
        }

        if (_hasGlassesColorsChanged)
        {
            SaveGlassesColor();
        }
    }

    /// <summary>
    /// Example: color (0.5, 0.4, 0.3), swatch "hair_colors_001-001" and slider 0.7 give
    /// "0.5-0.4-0.3-hair_colors_001-001-0.7". Slider position 0 is used when the swatch id is empty
    /// or unknown.
    /// </summary>
    private string HairUiToHairID() 
    {
        float sliderValue = 0.0f;
        SliderColorGroupObjects colorHairObject = null;

        if (!string.IsNullOrEmpty(_currentHairColorSliderID) && _hairSliderGradientDictList.TryGetValue(_currentHairColorSliderID, out colorHairObject)) 
        {
            sliderValue = colorHairObject._sliderValue;
        }

        return string.Format("{0}-{1}-{2}-{3}-{4}", _currentHairColor.r, _currentHairColor.g, _currentHairColor.b, _currentHairColorSliderID, sliderValue);
    }

    /// <summary>
    /// Persists the hair string as the equipped HairColor item and clears the hair dirty flag.
    /// </summary>
    private void SaveHairColor() 
    {
        CheckedManager.instance.SetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType.HairColor, HairUiToHairID());
        _hasHairValueChanged = false;
    }

    /// <summary>
    /// Writes the hair string to the in-memory outfit only and marks hair as changed, so saving
    /// waits for close or a hair toggle.
    /// </summary>
    private void UpdateLocalOutfitHairColor() 
    {
        PlayerInventoryManager.instance.AvatarCustomizations.AddToCurrentOutfitInMemory(SharedSDKUtils.AvatarCustomizationType.HairColor, HairUiToHairID());
        _hasHairValueChanged = true;
    }

    /// <summary>
    /// Ten '-' joined parts: frame RGB, frame slider, lens RGB, lens slider, then the alpha value
    /// twice. The loaders read slider positions from parts 3, 7 and 9.
    /// </summary>
    private string GlassesUiToGlassesID() 
    {   
        return string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}", _currentFramesColor.r, 
                                                                            _currentFramesColor.g,
                                                                            _currentFramesColor.b,
                                                                            _framesColorSliderValue,
                                                                            _currentLensesColor.r,
                                                                            _currentLensesColor.g,
                                                                            _currentLensesColor.b,
                                                                            _lensesColorSliderValue,
                                                                            _lensesAlphaSliderValue,
                                                                            _lensesAlphaSliderValue
                                                                            );
    }

    private void SaveGlassesColor() 
    {
        CheckedManager.instance.SetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType.GlassesColor, GlassesUiToGlassesID());
        _hasGlassesColorsChanged = false;
    }

    /// <summary>
    /// Updates the in-memory outfit only and marks glasses colors as changed for the next close.
    /// </summary>
    private void UpdateLocalOutfitGlassesColor() 
    {
        PlayerInventoryManager.instance.AvatarCustomizations.AddToCurrentOutfitInMemory(SharedSDKUtils.AvatarCustomizationType.GlassesColor, GlassesUiToGlassesID());
        _hasGlassesColorsChanged = true;
    }

    /// <summary>
    /// Returns the Toggle on the named child of go after attaching onAction, or null if either is
    /// missing; Activate later sets isOn on the returned toggle fields.
    /// </summary>
    private Toggle AssignUIToggleElement(GameObject go, string name, UnityEngine.Events.UnityAction<Toggle> onAction) 
    {
        Transform findObj = _CoreUtils.FindTransformChildByName(go, name);
        if (findObj) 
        {
            Toggle tog = findObj.GetComponent<Toggle>();
            if (tog) 
            {

 // The listener ignores the new bool and passes the toggle itself, so callbacks read isOn from it.
 tog.onValueChanged.AddListener((a) => 
           {
            onAction.Invoke(tog);
            });
                return tog;
            }
        }
        return null;
    }

    /// <summary>
    /// Turns the swatch on first if asked, then adds the callback, reparents it into the panel's
    /// scroll content and joins the panel's ToggleGroup.
    /// </summary>
    private void AssignAndRegisterUIToggleElement(ScrollRect sRect, GameObject togG, GameObject tog, string name, UnityEngine.Events.UnityAction<Toggle> onAction, bool initialzeOn) 
    {
        ToggleGroup _togGroup = togG.GetComponent<ToggleGroup>();
        Toggle toggle = tog.GetComponent<Toggle>();

        if (toggle) 
        {
            // Set before the listener is added, so preselecting a swatch does not run its callback
            // and does not load anything on the avatar.
            if (initialzeOn) 
            {
                toggle.isOn = true;
            }

            toggle.onValueChanged.AddListener((a) => 
            {
                onAction.Invoke(toggle);
            });

            // Reparenting into the scroll content can change the scale, so it is reset to one.
            toggle.transform.SetParent(sRect.content);
            toggle.transform.localScale = Vector3.one;

            // Both registered with the group and assigned to it, so turning one swatch on turns
            // the others off.
            _togGroup.RegisterToggle(toggle);
            toggle.group = _togGroup;
        }
    }

    // directly refer to gameObject to avoid nested toggle groups due to an issue on the unity side:
    // https://forum.unity.com/threads/toggle-group-question-if-a-toggle-is-special-then-it-isnt-included-in-the-toggle-group.463862/
    #region UI CALLBACKS
    private void OnFaceColorToggle(Toggle tog) 
    {
        // Turning a swatch off also fires this listener; only the toggle turned on does any work.
        if (!tog.isOn) 
        {
            return;
        }

        string currentFaceColor = CheckedManager.instance.GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.SkinToneF);
        string newFaceColor = tog.gameObject.name;

        var tempSLit = currentFaceColor.Split('-');
        var tempNLit = newFaceColor.Split('-');

        // Keeps the first segment of the current skin value and takes the second from the toggle
        // name. Example: current "y-05" and toggle "x-02-t" give "y-02".
        string finalSkin = tempSLit[0] + "-" + tempNLit[1];
        CheckedManager.instance.LoadPlayerAvatarItem(SharedSDKUtils.AvatarCustomizationType.SkinToneF, finalSkin);
    }

    private void OnEyesColorToggle(Toggle tog) 
    {
        if (!tog.isOn) 
        {
            return;
        }

        var currentEyesColor = CheckedManager.instance.GetPlayerCustomization(SharedSDKUtils.AvatarCustomizationType.EyesF);
        string newEyesColor = tog.gameObject.name;

        var tempSLit = currentEyesColor.Split('-');
        var tempNLit = newEyesColor.Split('-');

        string finalEyes = tempSLit[0] + "-" + tempNLit[1];
        CheckedManager.instance.LoadPlayerAvatarItem(SharedSDKUtils.AvatarCustomizationType.EyesF, finalEyes);
    }

    /// <summary>
    /// Switches the hair slider to the chosen swatch: its gradient becomes the background, the
    /// slider returns to the position stored for it, and the sampled color is applied and saved at
    /// once.
    /// </summary>
    private void OnHairColorToggle(Toggle tog) 
    {
        if (!tog.isOn) 
        {
            return;
        }

        _currentHairColorSliderID = tog.gameObject.name;
        // The toggle name must be a key of the hair dictionary, otherwise the indexer throws
        // KeyNotFoundException.
        _colorHairBackgroundImage.texture = _hairSliderGradientDictList[_currentHairColorSliderID]._backgroundTexture;
        _colorHairSliderSampleTexture = (Texture2D)_colorHairBackgroundImage.mainTexture;

        // If the stored position differs from the current one, this assignment also runs
        // OnProcessHairColorSlider through its listener; the lines below sample the same pixel
        // again either way.
        _colorHairSlider.value = _hairSliderGradientDictList[_currentHairColorSliderID]._sliderValue;

        float sampleX = _colorHairSliderSampleTexture.width * _colorHairSlider.value;
        Color sampleColor = _colorHairSliderSampleTexture.GetPixel((int)sampleX, _colorHairSliderSampleTexture.height / 2);
        _colorHairSliderKnobImage.color = sampleColor;

        _currentHairColor = sampleColor;

        CheckedManager.instance.ApplyHairColor(sampleColor);

        // Saved right away, which also clears the hair dirty flag.
        SaveHairColor();
    }

    // These should be handled with states
    private void OnFaceSelected(Toggle tog) 
    {
        // Shows or hides the current gender's skin panel following the tab.
        _colorGroupObjectDict[GetGenderColorID(ColorGroupID.SkinToneF)]._localGameObject.SetActive(tog.isOn);
    }

    private void OnEyesSelected(Toggle tog) 
    {
        _colorGroupObjectDict[GetGenderColorID(ColorGroupID.EyesF)]._localGameObject.SetActive(tog.isOn);
    }

    /// <summary>
    /// Recomputes the layout for the frames panel and shows or hides it with the tab; the toggle
    /// group turns the lenses tab off, which hides the lenses panel.
    /// </summary>
    private void OnFramesSelected(Toggle tog) 
    {
        if (_isLandscape) 
        {
            _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_glassesFramesHeight * 1.1f));
        } 
        else 
        {
            _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_glassesTabSelectHeight + _glassesFramesHeight));
        }

        _glassesFrameColorObject.SetActive(tog.isOn);
    }

    /// <summary>
    /// In landscape the lenses tab uses the same frames-based height as the frames tab.
    /// </summary>
    private void OnLensesSelected(Toggle tog) 
    {
        if (_isLandscape) 
        {
            _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_glassesFramesHeight * 1.1f));
        } 
        else 
        {
            _mainScrollRectTransform.offsetMax = new Vector2(_originalScrollOffsetMax.x, _originalScrollRectOffset - (_glassesLensesHeight + _glassesTabSelectHeight));
        }

        _glassesLensesColorObject.SetActive(tog.isOn);
    }

    // Simulated preview
    private void OnVersusSelected(Toggle tog) 
    {
        // Acts only when the tab turns on, moving the camera and selecting the pose category in
        // the profile controller.
        if (tog.isOn) 
        {
            _hubProfileController.SetCameraState(SharedSDKUtils.AvatarCustomizationType.PoseIntro);
            _hubProfileController.SelectCategory((int)SharedSDKUtils.AvatarCustomizationType.PoseIntro);
        }
    }

    // Simulated preview
    private void OnVictorySelected(Toggle tog) 
    {
        if (tog.isOn) 
        {
            _hubProfileController.SetCameraState(SharedSDKUtils.AvatarCustomizationType.PoseVictory);
            _hubProfileController.SelectCategory((int)SharedSDKUtils.AvatarCustomizationType.PoseVictory);
        }
    }

    /// <summary>
    /// Acts only when the tab turns on and selects the catch phrase category; the camera is left
    /// unchanged.
    /// </summary>
    private void OnCatchPhraseIntroSelected(Toggle tog) 
    {
        if (tog.isOn) 
        {  
            _hubProfileController.SelectCategory((int)SharedSDKUtils.AvatarCustomizationType.CatchPhraseIntro); 
        }
    }

    private void OnCatchPhraseVictorySelected(Toggle tog) 
    {
        if (tog.isOn) 
        { 
            _hubProfileController.SelectCategory((int)SharedSDKUtils.AvatarCustomizationType.CatchPhraseVictory); 
        }
    }
    #endregion UI CALLBACK

    #region GENDER SWAP
    /// <summary>
    /// Rebinds the existing hair toggles to the equipped hair value after a gender swap and
    /// restores the slider, without building new swatches.
    /// </summary>
    private void InitializeHairInfoFromGenderSwap() 
    {
        // reset toggles;

        var availableTogGroupToggles = _colorGroupObjectDict[ColorGroupID.Hair]._localScrollRect.GetComponentsInChildren<Toggle>();

        // Hair maps to itself, so this is the same panel whose toggles were collected.
        ToggleGroup availableTogGroup = _colorGroupObjectDict[GetGenderColorID(ColorGroupID.Hair)]._localGameObject.GetComponent<ToggleGroup>();
        var currentItem = CheckedManager.instance.GetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType.HairColor);

        var currentItemSplit = currentItem.Split('-');
        var properStructure = currentItemSplit.Length >= 6;

        // Listeners are removed and toggles unregistered before being turned off, so this reset
        // runs no callbacks and the group cannot force a toggle back on.
        for (int i = 0; i < availableTogGroupToggles.Length; ++i)
        {
            availableTogGroupToggles[i].onValueChanged.RemoveAllListeners();
            availableTogGroup.UnregisterToggle(availableTogGroupToggles[i]);
            availableTogGroupToggles[i].isOn = false;
        }

        for (int i = 0; i < availableTogGroupToggles.Length; ++i) 
        {
            var tID = availableTogGroupToggles[i].gameObject.name;
            var togSplit = tID.Split('-');
            var ti = availableTogGroupToggles[i];

            // Same rule as loading: the toggle name's second segment must equal part 4 of the
            // equipped hair string.
            if (properStructure && togSplit[1] == currentItemSplit[4]) 
            {
                ti.isOn = true;
            }
            
            // Turning the match on happens before this listener is attached, so the preselection
            // does not apply or save a color.
            ti.onValueChanged.AddListener((a) => 
            {
                OnHairColorToggle(ti);
            });
            RefreshableListenerUtility.RefreshAttachedListeners(ti.gameObject);

            availableTogGroup.RegisterToggle(ti);
            ti.group = availableTogGroup;
        }

        // Same restore as at the end of IE_LoadHairToggleLists; the background changes only for a
        // known swatch id.
        _currentHairColorSliderID = properStructure ? currentItemSplit[3] + "-" + currentItemSplit[4] : "hair_colors_001-001";
        _colorHairSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[5])) : 0.5f;

        SliderColorGroupObjects cachedHairObj;
        if (_hairSliderGradientDictList.TryGetValue(_currentHairColorSliderID, out cachedHairObj)) 
        {
            _colorHairBackgroundImage.texture = cachedHairObj._backgroundTexture;
            _colorHairSliderSampleTexture = (Texture2D)_colorHairBackgroundImage.mainTexture;
        }
        
        // Applies the restored color and updates the outfit string, which marks hair as changed.
        OnProcessHairColorSlider(_colorHairSlider.value);
    }

    /// <summary>
    /// Rebinds the skin or eye toggles of the current gender's panel, including inactive ones, to
    /// the equipped value after a gender swap.
    /// </summary>
    private void InitializeTogglesFromGenderSwap(SharedSDKUtils.AvatarCustomizationType aType, ColorGroupID cID, UnityEngine.Events.UnityAction<Toggle> onAction) 
    {
        var availableFaceGoToggles = _colorGroupObjectDict[GetGenderColorID(cID)]._localScrollRect.GetComponentsInChildren<Toggle>(true);

        ToggleGroup availableTogGroup = _colorGroupObjectDict[GetGenderColorID(cID)]._localGameObject.GetComponent<ToggleGroup>();
        var currentItem = CheckedManager.instance.GetPlayerAvatarEquippedItem(aType);
        var currentItemSplit = currentItem.Split('-');

        for (int i = 0; i < availableFaceGoToggles.Length; ++i)
        {
            availableFaceGoToggles[i].onValueChanged.RemoveAllListeners();
            availableTogGroup.UnregisterToggle(availableFaceGoToggles[i]);
            availableFaceGoToggles[i].isOn = false;
        }

        for (int i = 0; i < availableFaceGoToggles.Length; ++i) 
        {
            var tID = availableFaceGoToggles[i].gameObject.name;
            var togSplit = tID.Split('-');
            var ti = availableFaceGoToggles[i];

            // Compares second segments. Example: toggle "x-02-t" and equipped "y-02" both give
            // "02". An equipped value without '-' makes the right-hand index throw
            // IndexOutOfRangeException.
            if (togSplit[1] == currentItemSplit[1]) 
            {
                ti.isOn = true;
            }
            
            ti.onValueChanged.AddListener((val) => 
            {
                onAction.Invoke(ti);
            });

            availableTogGroup.RegisterToggle(ti);
            ti.group = availableTogGroup;
        }
    }

    /// <summary>
    /// Restores the glasses sliders from the equipped string with the same parts and defaults as
    /// IE_LoadGlassesInfo. Listeners are not added again; the handlers are called by hand, and an
    /// assignment that changes a slider's value also runs them through the existing listeners.
    /// </summary>
    private void InitializeGlassesInfoFromGenderSwap() 
    {
        var currentItem = CheckedManager.instance.GetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType.GlassesColor);
        var currentItemSplit = currentItem.Split('-');
        var properStructure = currentItemSplit.Length >= 10;
        
        _framesColorSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[3])) : 0.5f;
        OnProcessFrameColorSlider(_framesColorSlider.value);

        _lensesColorSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[7])) : 1.0f;
        OnProcessLensesColorSlider(_lensesColorSlider.value);

        _lensesAlphaSlider.value = properStructure ? Mathf.Clamp01(float.Parse(currentItemSplit[9])) : 1.0f;
        OnProcessLensesAlphaSlider(_lensesAlphaSlider.value);
    }
    #endregion GENDER SWAP
}
