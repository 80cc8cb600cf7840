/*
 * Holds one full set of button style values as a plain struct, so each copy passed to
 * DynamicButtonAnimStates.SetStyle is separate from where it came from. It can be filled field by
 * field, or copied whole from a DynamicButtonStyleSave asset, which is the route SetStyle and
 * SetToDefaultStyle use.
 */
using UnityEngine;

/// <summary>
/// Colors come in one set per state (normal, highlight, pressed, disabled), and each state method
/// picks its own set.
/// </summary>
public struct DynamicButtonData
{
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

    /// <summary>
    /// The spec colors tint the top highlight layer, which the state methods change only for the
    /// Gradient style.
    /// </summary>
    public Color specCol;
    public Color specHighlightCol;
    public Color specPressedCol;
    public Color specDisabledCol;
    /// <summary>
    /// Above zero, this turns on the shadow and the vertical press motion and sets the face's
    /// resting height. At zero or below, the face does not move.
    /// </summary>
    public float btnThickness;
    public DynamicBtnStyle style;
    public Sprite iconSprite;
    public Sprite btnSpriteDisabled;
    public Sprite iconSpriteDisabled;
    /// <summary>
    /// curBtnSpr is the face sprite for the enabled states, and curFlatCircleSpr replaces it when a
    /// Gradient button is disabled.
    /// </summary>
    public Sprite curBtnSpr;
    public Sprite curFlatCircleSpr;
    public int cornerRoundness;
    /// <summary>
    /// Values above zero show the stroke layer.
    /// </summary>
    public int strokeWidth;

    /// <summary>
    /// Sets every field, as a struct constructor must before it returns.
    /// </summary>
    public DynamicButtonData(Color baseCol, Color pressedCol, Color disabledCol, Color highlightCol, Color shadowCol,
        Color textCol, Color textDisabledCol, Color iconColor, Color iconDisabledCol, Color strokeCol,
        Color strokeHighlightCol, Color strokePressedCol, Color strokeDisabledCol, Color specCol, Color specHighlightCol,
        Color specPressedCol, Color specDisabledCol, float btnThickness, DynamicBtnStyle style, Sprite iconSprite,
        Sprite btnSpriteDisabled, Sprite iconSpriteDisabled, Sprite curBtnSpr, Sprite curFlatCircleSpr, 
        int cornerRoundness, int strokeWidth)
    {
        this.pressedCol = pressedCol;
        this.baseCol = baseCol;
        this.disabledCol = disabledCol;
        this.highlightCol = highlightCol;
        this.shadowCol = shadowCol;
        this.textCol = textCol;
        this.textDisabledCol = textDisabledCol;
        this.iconColor = iconColor;
        this.iconDisabledCol = iconDisabledCol;
        this.strokeCol = strokeCol;
        this.strokeHighlightCol = strokeHighlightCol;
        this.strokePressedCol = strokePressedCol;
        this.strokeDisabledCol = strokeDisabledCol;
        this.specCol = specCol;
        this.specHighlightCol = specHighlightCol;
        this.specPressedCol = specPressedCol;
        this.specDisabledCol = specDisabledCol;
        this.btnThickness = btnThickness;
        this.style = style;
        this.iconSprite = iconSprite;
        this.btnSpriteDisabled = btnSpriteDisabled;
        this.iconSpriteDisabled = iconSpriteDisabled;
        this.curBtnSpr = curBtnSpr;
        this.curFlatCircleSpr = curFlatCircleSpr;
        this.cornerRoundness = cornerRoundness;
        this.strokeWidth = strokeWidth;

    }

    /// <summary>
    /// Copies every field by name from the asset. The asset must not be null, since each read goes
    /// through it, and later edits to the asset do not reach this copy.
    /// </summary>
    public DynamicButtonData(DynamicButtonStyleSave savedStyle)
    {
        pressedCol = savedStyle.pressedCol;
        baseCol = savedStyle.baseCol;
        disabledCol = savedStyle.disabledCol;
        highlightCol = savedStyle.highlightCol;
        shadowCol = savedStyle.shadowCol;
        textCol = savedStyle.textCol;
        textDisabledCol = savedStyle.textDisabledCol;
        iconColor = savedStyle.iconColor;
        iconDisabledCol = savedStyle.iconDisabledCol;
        strokeCol = savedStyle.strokeCol;
        strokeHighlightCol = savedStyle.strokeHighlightCol;
        strokePressedCol = savedStyle.strokePressedCol;
        strokeDisabledCol = savedStyle.strokeDisabledCol;
        specCol = savedStyle.specCol;
        specHighlightCol = savedStyle.specHighlightCol;
        specPressedCol = savedStyle.specPressedCol;
        specDisabledCol = savedStyle.specDisabledCol;
        btnThickness = savedStyle.btnThickness;
        style = savedStyle.style;
        iconSprite = savedStyle.iconSprite;
        btnSpriteDisabled = savedStyle.btnSpriteDisabled;
        iconSpriteDisabled = savedStyle.iconSpriteDisabled;
        curBtnSpr = savedStyle.curBtnSpr;
        curFlatCircleSpr = savedStyle.curFlatCircleSpr;
        cornerRoundness = savedStyle.cornerRoundness;
        strokeWidth = savedStyle.strokeWidth;

    }
}
