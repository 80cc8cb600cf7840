using UnityEngine;
using TMPro;

[CreateAssetMenu(fileName = "DynamicButtonSetupSave", menuName = "Studio/Dynamic Button Setup", order = 1)]
public class DynamicButtonStyleSave : ScriptableObject {
	
	public Color baseCol;
	public Color pressedCol;
	public Color disabledCol;
	public Color highlightCol;
	public Color shadowCol;
	public Color textCol;
	public Color textDisabledCol;
	public Color iconColor;
	public Color iconDisabledCol;
	public Color strokeCol;
	public Color strokeHighlightCol;
	public Color strokePressedCol;
	public Color strokeDisabledCol;
	public Color specCol;
	public Color specHighlightCol;
	public Color specPressedCol;
	public Color specDisabledCol;
	public float btnThickness;
	
	public DynamicBtnStyle style;
	public Sprite iconSprite;
	
	public Sprite btnSpriteDisabled; //aka override sprite
	public Sprite iconSpriteDisabled;
	
	/// <summary>
	/// These two are read only when loading a style; writing them has no effect on what gets saved.
	/// </summary>
	public Sprite curBtnSpr; //read only when replacing from this save profile (don't save to this)
	public Sprite curFlatCircleSpr; //read only when replacing from this save profile (don't save to this)
	
	/// <summary>
	/// Loading needs roundness and stroke to pick sprites from the same index sets as the original.
	/// </summary>
	public int cornerRoundness; //currently required to load default safely
	public int strokeWidth; //currently required to load default safely
	
	public void CopyFromDynamicButtonSetup(DynamicButtonSetup source) {
		//copy only the fields that are relevant to the button style, not the calculated fields
		pressedCol = source.pressedCol;
		baseCol = source.baseCol;
		disabledCol = source.disabledCol;
		highlightCol = source.highlightCol;
		shadowCol = source.shadowCol;
		textCol = source.textCol;
		textDisabledCol = source.textDisabledCol;
		iconColor = source.iconColor;
		iconDisabledCol = source.iconDisabledCol;
		strokeCol = source.strokeCol;
		strokeHighlightCol = source.strokeHighlightCol;
		strokePressedCol = source.strokePressedCol;
		strokeDisabledCol = source.strokeDisabledCol;
		specCol = source.specCol;
		specHighlightCol = source.specHighlightCol;
		specPressedCol = source.specPressedCol;
		specDisabledCol = source.specDisabledCol;
		btnThickness = source.btnThickness;
		
		style = source.style;
		iconSprite = source.iconSprite;
		btnSpriteDisabled = source.btnSpriteDisabled;
		iconSpriteDisabled = source.iconSpriteDisabled;
		// Null guards let a snapshot be taken before the image is wired.
		curBtnSpr = source.btnImgObj ? source.btnImgObj.sprite : null;
		curFlatCircleSpr = source.GetCornerCircleSpriteForCurrentRoundness();
		cornerRoundness = source.cornerRoundness;
		strokeWidth = source.strokeWidth;
	}
}
