using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Both components are fetched in Start, so the object must carry a Button and a
/// DynamicButtonAnimStates or setup fails on first use.
/// </summary>
[RequireComponent(typeof(Button))]
[RequireComponent(typeof(DynamicButtonAnimStates))]
[ExecuteInEditMode]
public class DynamicButtonSetup : MonoBehaviour {

	/// <summary>
	/// Each sprite array is indexed by cornerRoundness (some by a reduced roundness), so every
	/// array needs more entries than the largest roundness used.
	/// </summary>
	[Header("Resource Sprites")]
	[SerializeField] private Sprite[] enabledSprites;
	[SerializeField] private Sprite[] strokeSprites;
	[SerializeField] private Sprite[] octSprites;
	[SerializeField] private Sprite[] shadowSprites;
	[SerializeField] private Sprite[] shadowOct;
	[SerializeField] private Sprite[] flatCircleSprites;
	
	[HideInInspector] public int cornerRoundness = 8;
	[HideInInspector] public float btnThickness = 4f;
	[HideInInspector] public Color baseCol = Color.white;
	[HideInInspector] public Color specCol = Color.white;
	[HideInInspector] public Color strokeCol = Color.white;
	[HideInInspector] public Color shadowCol = Color.white;
	[HideInInspector] public Vector2 shadowOffset = Vector2.zero;
	[HideInInspector] public bool isFlatIcon = true;
	[HideInInspector] public int iconSize = 64;
	[HideInInspector] public bool iconAlignLeft = true;
	[HideInInspector] public Color iconColor = Color.white;
	[HideInInspector] public string tempText = "";
	[HideInInspector] public Color textCol = Color.white;
	[HideInInspector] public int maxFontSize = 60;
	[HideInInspector] public int alignedTextXMarginOffset = 50;
	private float textMarginDefault = 10f;
	
	//special color scheme options that we can use to override defaults
	[HideInInspector] public Color highlightCol = Color.white;
	[HideInInspector] public Color pressedCol = Color.white;
	[HideInInspector] public Color disabledCol = Color.white;
	[HideInInspector] public Color specHighlightCol = Color.white;
	[HideInInspector] public Color specPressedCol = Color.white;
	[HideInInspector] public Color specDisabledCol = Color.white;
	[HideInInspector] public Color strokeHighlightCol = Color.white;
	[HideInInspector] public Color strokePressedCol = Color.white;
	[HideInInspector] public Color strokeDisabledCol = Color.white;
	[HideInInspector] public Color iconDisabledCol = Color.white;
	[HideInInspector] public Color textDisabledCol = Color.white;

	[HideInInspector] public Sprite customButtonSprite;
	[HideInInspector] public Sprite customShadowSprite;
	[HideInInspector] public Image icnObj;
	[HideInInspector] public TextMeshProUGUI textObj;
	[HideInInspector] public Image btnImgObj;
	[HideInInspector] public Image strokeObj;
	[HideInInspector] public Image shadowObj;
	[HideInInspector] public Image hlObjTop;
	[HideInInspector] public RectTransform animRect;
	[HideInInspector] public Transform fxBackObj;
	[HideInInspector] public Transform fxFrontObj;
	
	[HideInInspector] public DynamicBtnStyle style;
	[HideInInspector] public int strokeWidth;
	[HideInInspector] public Sprite btnSpriteDisabled;
	[HideInInspector] public bool hasIcon;
	[HideInInspector] public Sprite iconSprite;
	[HideInInspector] public Sprite iconSpriteDisabled;
	[HideInInspector] public int iconXOffset;
	[HideInInspector] public bool hasText;
	[HideInInspector] public int textAlignment; //center0 left1 right2
	
	[HideInInspector] public bool overrideDefaultAnimColors = false;
	[HideInInspector] public bool showBaseColOverrides = false;
	[HideInInspector] public bool showSpecColOverrides = false;
	[HideInInspector] public bool showStrokeColOverrides = false;
	[HideInInspector] public bool showTxtIcnOverrides = false;
 
	private Button mButton;
	private DynamicButtonAnimStates anim;
	
	/// <summary>
	/// Order matters: anim states must be built and the default style saved before Cleanup destroys
	/// this component.
	/// </summary>
	void Start() {
		if (!Application.isPlaying) {
			return;
		}
		mButton = GetComponent<Button>();
		anim = GetComponent<DynamicButtonAnimStates>();
		SetupDynamicButtonAnimStates();
		Cleanup();
	}
	
	/// <summary>
	/// Hides parts that would render nothing, then removes this component; after Start nothing here
	/// can be called on this instance.
	/// </summary>
	void Cleanup() {
		if(icnObj && icnObj.sprite == null) {
			icnObj.gameObject.SetActive(false);
		}
		if(strokeObj && strokeWidth == 0) {
			strokeObj.gameObject.SetActive(false);
		}
		if(shadowObj && btnThickness == 0) {
			shadowObj.gameObject.SetActive(false);
		}
		if(hlObjTop && style != DynamicBtnStyle.Gradient) {
			hlObjTop.gameObject.SetActive(false);
		}
		if(fxBackObj && fxBackObj.childCount == 0) {
			fxBackObj.gameObject.SetActive(false);
		}
		if(fxFrontObj && fxFrontObj.childCount == 0) {
			fxFrontObj.gameObject.SetActive(false);
		}
		
		// finally, destroy the dynamic button setup itself (if using temp game obj with layout element to maintain sizing)
		Destroy(this);
	}

	/// <summary>
	/// Returns the button background sprite for the flat circle, based on current roundness.
	/// </summary>
	public Sprite GetCornerCircleSpriteForCurrentRoundness() {
		// Returns null rather than throwing when the array is missing or roundness is out of
		// range, so callers must accept a null sprite.
		if(flatCircleSprites == null || flatCircleSprites.Length <= cornerRoundness) {
			return null;
		}
		return flatCircleSprites[cornerRoundness];
	}
 
	/// <summary>
	/// Without overrides, every state colour is derived from baseCol, specCol, strokeCol, iconColor
	/// and textCol; with overrides, the inspector values are kept as they are.
	/// </summary>
	private void SetupDynamicButtonAnimStates() {
		// setup animation color states based on values from inspector
		if(!overrideDefaultAnimColors) {
			// first startup (and occasionally after resetting to defaults), use default color specifications
			
			// base
			ColorBlock btnColorBlock = GetColorTints(baseCol);
			baseCol = btnColorBlock.normalColor;
			highlightCol = btnColorBlock.highlightedColor;
			pressedCol = btnColorBlock.pressedColor;
			if(btnSpriteDisabled == null) {
				disabledCol = btnColorBlock.disabledColor; //disabled is set automatically by color tints function if no override
			} else {
				// A custom disabled sprite is shown untinted, so its colours are not muddied by
				// the grey tint.
				disabledCol = Color.white; //if someone wants a custom disabled look, always render it cleanly
			}
			//spec
			ColorBlock specColorBlock = GetColorTints(specCol);
			specHighlightCol = specColorBlock.highlightedColor;
			specPressedCol = specColorBlock.pressedColor;
			specDisabledCol = Color.clear; //never seen in the white gradient area (if some specific style uses a different spec style, they'll have to set custom values
			//stroke
			ColorBlock strokeColorBlock = GetColorTints(strokeCol);
			strokeHighlightCol = strokeColorBlock.highlightedColor;
			strokePressedCol = strokeColorBlock.pressedColor;
			strokeDisabledCol = strokeColorBlock.disabledColor;
			//icon
			if(isFlatIcon) {
				iconDisabledCol = GetGreyscaleRelativeToBase(iconColor); //greyscale
			} else {
				iconDisabledCol = Color.white; //clean for flippers and other specially colored icons
			}
			// Text and icon greys are measured against disabledCol, so disabledCol must be set
			// before these calls.
			textDisabledCol = GetGreyscaleRelativeToBase(textCol); //greyscale relative to base
		}
		
		// Index 0 draws the base first, leaving the stroke visible above it.
		if(style == DynamicBtnStyle.Hollow) {
			btnImgObj.transform.SetSiblingIndex(0); //need to show stroke above the b. decal
		}
		
		// now that setup is complete, save a reference to remember the default anim state (required for reset to work)
		// NOTE: Do NOT read colors BEFORE this step (baseCol, pressedCol, etc; anything after they may have the override so will break reset to default states)
		if(!anim.HasDefaultStyle) {
			DynamicButtonStyleSave saveData = ScriptableObject.CreateInstance<DynamicButtonStyleSave>();
			saveData.CopyFromDynamicButtonSetup(this);
			anim.SetDefaultStyle(saveData);
			return;
		}
		
		// otherwise, set the anim states to expected default based on current conditions
		// this should equate to the buttons base look in edit mode
		anim.SetToDefaultStyle();
	}
	
	/// <summary>
	/// Derives hover, pressed and disabled tints by HSV shifts. Example: v 0.95, s 0.1 gives s 0.05
	/// then highlight s -0.05 (clamped), v 1.05 (clamped), so near-white hover shows a faint hue.
	/// </summary>
	public ColorBlock GetColorTints(Color startCol) {
		float h, s, v;
		ColorBlock colors = ColorBlock.defaultColorBlock; //get a default ColorBlock
		colors.normalColor = startCol; //set the "clicked" color to what he's already set (we need this, or else he'll try to override the entire thing)
		
		//highlighted
		Color.RGBToHSV(startCol, out h, out s, out v);
		if (v >= 0.9f) {
			s += 0.9f - v; //reduce s first, then adjust v below; will make very white col "pinker"
		}
		colors.highlightedColor = Color.HSVToRGB(h, s-0.1f, v+0.1f); //make highlight a little lighter (more bright/less saturated)
		
		//pressed
		Color.RGBToHSV(startCol, out h, out s, out v);
		colors.pressedColor = Color.HSVToRGB(h, s+0.1f, v-0.1f); //make pressed a little darker (more dull/more saturated)
		
		//disabled
		Color.RGBToHSV(startCol, out h, out s, out v);
		// Pulls grey 20% toward mid grey: grayscale 0.9 gives 0.82, and 0.1 gives 0.18, so
		// disabled never reaches pure white or black.
		v = startCol.grayscale + (0.5f - startCol.grayscale)*0.2f; //darker col will be lighten, lighter col will be darken, by a little bit. should avoid disappearing color
		colors.disabledColor = Color.HSVToRGB(h, 0, v); //remove saturation (make gray) if set as disabled (for any disabled state that does not have a created sprite)

		// Hollow buttons show only their stroke, so normal and disabled fill are transparent and
		// hover or press only overlay at half alpha.
		if(style == DynamicBtnStyle.Hollow) {
			// special rules for hollow
			colors.normalColor = new Color(colors.normalColor.r, colors.normalColor.g, colors.normalColor.b, 0f); //make transparent - exception to above (need to hide folder background
			colors.highlightedColor = new Color(colors.highlightedColor.r, colors.highlightedColor.g, colors.highlightedColor.b, 0.5f); //make transparent (overlay color to avoid impacting imgObj with alpha
			colors.pressedColor = new Color(colors.pressedColor.r, colors.pressedColor.g, colors.pressedColor.b, 0.5f); //make transparent (overlay color to avoid impacting imgObj with alpha
			colors.disabledColor = new Color(colors.normalColor.r, colors.normalColor.g, colors.normalColor.b, 0f); //set whole button (icnObj and imgObj) to clear
		}
		
		return colors;
	}
	
	/// <summary>
	/// Reads btnImgObj.sprite, so btnImgObj must be assigned.
	/// </summary>
	public DynamicButtonData ExtractButtonData() {
		// return a container that is filled with everything another object instance of DBS might need in order to make a similar button
		// this only happens on click - will not impact frame rate unless excessively called
		return new DynamicButtonData(
			baseCol,
			pressedCol,
			disabledCol,
			highlightCol,
			shadowCol,
			textCol,
			textDisabledCol,
			iconColor,
			iconDisabledCol,
			strokeCol,
			strokeHighlightCol,
			strokePressedCol,
			strokeDisabledCol,
			specCol,
			specHighlightCol,
			specPressedCol,
			specDisabledCol,
			btnThickness,
			style,
			iconSprite,
			btnSpriteDisabled,
			iconSpriteDisabled,
			btnImgObj.sprite,
			GetCornerCircleSpriteForCurrentRoundness(),
			cornerRoundness,
			strokeWidth
		);
	}
	
	/// <summary>
	/// This calculates an appropriate clearly different greyscale appropriate color based on the buttonData's disabledCol, for editor window
	/// This allows lazy devs to not have to change disabled states unless really needed
	/// </summary>
	public Color GetGreyscaleRelativeToBase(Color inputColor) {
		float dh, ds, dv;
		float ih, iv, iSat;
		Color endCol = inputColor;
		
		Color.RGBToHSV(disabledCol, out dh, out ds, out dv);
		Color.RGBToHSV(inputColor, out ih, out iSat, out iv);
			
		// return same color, but with greyscale (saturation zeroed, by making hsv 0 sat)
		// if icon color is lighter than the button color, subtract (go further gray, do the opposite), else, add (get lighter col)
		// this ensures they always have sufficiently different hue/visibly different greyscale
		if(iv >= dv) {
			endCol = Color.HSVToRGB(dh, 0f, dv+0.25f);
		} else {
			endCol = Color.HSVToRGB(dh, 0f, dv-0.25f);
		}
		return endCol;
	}
	
	public Color GetColorOffset(Color inputColor, float hOffset, float sOffset, float vOffset) {
		// takes a color (generally should be baseCol or whatever) and offsets h,s, or v from existing
		float h, s, v;
		Color.RGBToHSV(inputColor, out h, out s, out v);
		
		// No wrapping or clamping is done here; h, s and v out of range are left to HSVToRGB.
		return Color.HSVToRGB(h+hOffset, s+sOffset, v+vOffset);
	}
 
	public void SetButtonDisplay() {
		// Runs every editor frame, so it returns until all references are wired rather than
		// half-applying a style.
		if(btnImgObj == null || strokeObj == null || hlObjTop == null || textObj == null || icnObj == null || shadowObj == null || animRect == null) {
			// need to exit any movements until we're ready, else we can get glitches where suddenly the highlight is set to clear but isn't set to active (so never shows up in edit mode later)
			return;
		}
		
		// full reset of all spriteIDs and colors
		switch (style) {
			case DynamicBtnStyle.Gradient:
				// With a stroke, a less rounded sprite keeps the inner curve parallel to the outer
				// one. Example: roundness 8, stroke 6 gives max(2, 4) = 4.
				btnImgObj.sprite = (strokeWidth == 0 ? enabledSprites[cornerRoundness] : enabledSprites[Mathf.Max(cornerRoundness-strokeWidth, cornerRoundness/2)]); // circle - the dynamic feature. If there is a stroke active, bump down a bit
				btnImgObj.color = baseCol;
				// Negative sizeDelta shrinks the base by the stroke on each side so the stroke
				// ring shows around it.
				btnImgObj.rectTransform.sizeDelta = new Vector2(-strokeWidth*2f,-strokeWidth*2f); //shrink to compensate for stroke width
				
				strokeObj.sprite = flatCircleSprites[cornerRoundness]; //stroke is always same size as full circle - just peeks out from behind the base
				strokeObj.color = (strokeWidth > 0 ? strokeCol : Color.clear);
				
				hlObjTop.color = specCol;
				SetHighlightDisplay();
				
				//setup proper drop shadow
				shadowObj.sprite = shadowSprites[cornerRoundness];
				SetShadowDisplay();
				break;
			case DynamicBtnStyle.Flat:
				btnImgObj.sprite = (strokeWidth == 0 ? flatCircleSprites[cornerRoundness] : flatCircleSprites[Mathf.Max(cornerRoundness-strokeWidth, cornerRoundness/2)]); // circle - from flat button assets; prof button sprites
				btnImgObj.color = baseCol;
				btnImgObj.rectTransform.sizeDelta = new Vector2(-strokeWidth*2f,-strokeWidth*2f); //shrink to compensate for stroke width
				
				strokeObj.sprite = flatCircleSprites[cornerRoundness]; //stroke is always same size as full circle - just peeks out from behind the base
				strokeObj.color = (strokeWidth > 0 ? strokeCol : Color.clear);
				
				hlObjTop.color = Color.clear;
				
				//setup proper drop shadow
				shadowObj.sprite = shadowSprites[cornerRoundness];
				SetShadowDisplay();
				break;
			case DynamicBtnStyle.Hollow:
				btnImgObj.sprite = flatCircleSprites[cornerRoundness];
				btnImgObj.color = Color.clear;
				btnImgObj.rectTransform.sizeDelta = Vector2.zero;
				
				strokeObj.sprite = strokeSprites[cornerRoundness];
				strokeObj.color = strokeCol;
				
				hlObjTop.color = Color.clear; //no highlight by default
				
				shadowObj.sprite = shadowSprites[cornerRoundness];
				shadowObj.color = Color.clear;
				break;
			case DynamicBtnStyle.Octagon:
				// Octagon corners drop by half the stroke only. Example: roundness 8, stroke 4
				// gives max(6, 4) = 6.
				btnImgObj.sprite = ((strokeWidth == 0) ? octSprites[cornerRoundness] : octSprites[Mathf.Max(cornerRoundness-(strokeWidth/2), cornerRoundness/2)]); // circle - the dynamic feature. If there is a stroke active, bump down a bit
				btnImgObj.color = baseCol;
				btnImgObj.rectTransform.sizeDelta = new Vector2(-strokeWidth*2f,-strokeWidth*2f); //shrink to compensate for stroke width
				
				strokeObj.sprite = octSprites[cornerRoundness]; //stroke is same size as full octagon; stroke only available in colors (no sprite)
				strokeObj.color = strokeCol;
				
				hlObjTop.color = Color.clear; //no highlight by default
				
				//setup proper drop shadow
				shadowObj.sprite = shadowOct[cornerRoundness];
				SetShadowDisplay();
				break;
			case DynamicBtnStyle.Custom:
				btnImgObj.sprite = customButtonSprite;
				btnImgObj.color = baseCol;
				btnImgObj.rectTransform.sizeDelta = Vector2.zero;
				
				shadowObj.sprite = customShadowSprite;
				SetShadowDisplay();
				
				strokeObj.color = Color.clear; //none available for custom styles at this time (will make outside the scope of this class)
				hlObjTop.color = Color.clear; //no highlight by default
				break;
		}
		// Lifts the face by the thickness so the shadow below shows as the button's depth.
		animRect.anchoredPosition = new Vector2(0f, btnThickness); //move animating portion of button (setting position restores pos after play mode error with animation rect position editor)
 
		// general update calls
		SetupIcon();
		SetupText();
		
		// override awkward/special cases regarding margins and alignment so button displays better
		if(style == DynamicBtnStyle.Custom || (!hasIcon && !hasText)) {
			//custom styles and empty buttons get no text margins
			textObj.margin = Vector4.zero;
			return;
		}
		float leftMargin = 0f;
		float rightMargin = 0f;
		// Margins grow with strokeWidth so text never runs over the stroke.
		float marginCurrent = textMarginDefault + strokeWidth;
		switch (textAlignment) {
			case 0: //center the text in the button
				rightMargin = 0f;
				leftMargin = 0f;
				textObj.alignment = TextAlignmentOptions.Center;
				break;
			case 1: //left align text in editor
				//factor in a bit of extra margin around edges to avoid crispyness with the edges of our button
				rightMargin = alignedTextXMarginOffset;
				leftMargin = 0f;
				textObj.alignment = TextAlignmentOptions.Left;
				break;
			case 2: //right align text in editor
				rightMargin = 0f;
				leftMargin = alignedTextXMarginOffset;
				textObj.alignment = TextAlignmentOptions.Right;
				break;
		}
		
		
		// note that when adjusting margins, we're taking stroke width into account
		if(!hasIcon) {
			// text alone, all margins set to min distance (text scales to field)
			textObj.margin = new Vector4(Mathf.Max(marginCurrent, rightMargin), marginCurrent, Mathf.Max(marginCurrent, leftMargin), marginCurrent);
		} else if (hasIcon && !hasText) {
			// icon, but no text
			//position the icon the desired distance from left edge (for reference)
			icnObj.rectTransform.anchorMin = new Vector2(0.5f, 0.1f);
			icnObj.rectTransform.anchorMax = new Vector2(0.5f, 0.9f);
			icnObj.rectTransform.pivot = new Vector2(0.5f, 0.5f);
			icnObj.rectTransform.SetAnchoredPosX(iconXOffset);
		} else {
			// icon and text
			//position the icon the desired distance from left edge (for reference)
			if(iconAlignLeft) {
				// 1. up icon on the left side and set everything lined up by that distance
				icnObj.rectTransform.anchorMin = new Vector2(0f, 0.1f);
				icnObj.rectTransform.anchorMax = new Vector2(0f, 0.9f);
				icnObj.rectTransform.pivot = new Vector2(0f, 0.5f);
				
				// Icon sits 40 units plus offset from the left edge, never past it. Example:
				// offset -10 gives 30 and offset -60 gives 0.
				float dimIcnXOffset = Mathf.Max(0, 40 + iconXOffset); //desired width from left dimension; min 0
				icnObj.rectTransform.SetAnchoredPosX(dimIcnXOffset);
				float iconBoundaryDistanceFromLeft = icnObj.rectTransform.anchoredPosition.x;
				float iconLongFormWidth = icnObj.rectTransform.rect.width;
				// Text starts after the icon's edge offset, width and a small gap; centred text
				// mirrors this on the right so it stays centred in the button.
				float iconMargins = iconBoundaryDistanceFromLeft + iconLongFormWidth + textMarginDefault; //plus a bit offset to account for showing text edges next to button edges
				
				//apply margin logic
				textObj.margin = new Vector4(
					Mathf.Max(iconMargins, iconMargins+rightMargin), //handle left align case where we need to shove away from icon
					marginCurrent, 
					(textAlignment == 0) ? iconMargins : Mathf.Max(marginCurrent, leftMargin), //handle centered case where both sides mirror the icon margin
					marginCurrent
				);
			} else {
				// 2. put icon on right side, everything else is pushed away
				icnObj.rectTransform.anchorMin = new Vector2(1f, 0.1f);
				icnObj.rectTransform.anchorMax = new Vector2(1f, 0.9f);
				icnObj.rectTransform.pivot = new Vector2(1f, 0.5f);
				
				// Mirrors the left case with negative positions, which are capped at 0 so the icon
				// never leaves the right edge.
				float dimIcnXOffset = Mathf.Min(0, -40 - iconXOffset); //desired width from other dimension; max zero
				icnObj.rectTransform.SetAnchoredPosX(dimIcnXOffset);	
				float iconBoundaryDistanceFromRight = -icnObj.rectTransform.anchoredPosition.x; //negative of what'd usually be set as position since we're on right edge			
				float iconLongFormWidth = icnObj.rectTransform.rect.width;
				float iconMargins = iconBoundaryDistanceFromRight + iconLongFormWidth + textMarginDefault; //plus a bit offset to account for showing text edges next to button edges
				
				//apply margin logic
				textObj.margin = new Vector4(
					(textAlignment == 0) ? iconMargins : Mathf.Max(marginCurrent, rightMargin), //handle centered case where both sides mirror the icon margin
					marginCurrent, 
					Mathf.Max(iconMargins, iconMargins+leftMargin), //handle right align case where we need to shove away from icon
					marginCurrent
				);
			}
		}
	}
	
	void SetupIcon() {
		icnObj.sprite = iconSprite;
		if(hasIcon) {
			icnObj.color = iconColor;
			// A zero width with a clear colour hides the icon without disabling its object, so
			// layout still holds it.
			icnObj.rectTransform.SetSizeDeltaX(iconSize);
		} else {
			icnObj.color = Color.clear;
			icnObj.rectTransform.SetSizeDeltaX(0f);
		}
	}
	
	void SetupText() {
		if(hasText) {
			textObj.text = tempText;
			textObj.color = textCol;
			textObj.fontSizeMax = maxFontSize;
		} else {
			textObj.color = Color.clear;
		}
	}
	
	void SetHighlightDisplay() {
		// resize the white hl object to fit the y dim of button based on style of button (on top or small)
		hlObjTop.rectTransform.SetAnchoredPosY(-strokeWidth - 4);
		hlObjTop.rectTransform.sizeDelta = new Vector2(-strokeWidth*2 - 8, Mathf.Max(8, cornerRoundness*2));
		hlObjTop.sprite = flatCircleSprites[Mathf.Max(cornerRoundness-strokeWidth, cornerRoundness/2)];
	}
	
	/// <summary>
	/// A thickness of zero hides the shadow, so any shadowOffset is then ignored.
	/// </summary>
	void SetShadowDisplay() {
		// resize the drop shadow to be flush with button, plus offset
		if(btnThickness == 0) {
			shadowObj.color = Color.clear;
			return;
		}
		shadowObj.color = shadowCol;
		shadowObj.rectTransform.SetSizeDeltaX(btnThickness + shadowOffset.x);
		shadowObj.rectTransform.SetSizeDeltaY(btnThickness + shadowOffset.y);
	}
		
	/// <summary>
	/// Only in edit mode, so styling previews live in the editor; in play the component is gone
	/// after Start.
	/// </summary>
	void Update() {
		//just update the display elements of the button and/or the icon
		if (!Application.isPlaying) {
			SetButtonDisplay();
		}
	}
}
