/*
 * Drives a layered UI button through four looks (normal, highlight, pressed, disabled) by
 * recoloring its image, shadow, stroke, icon, text and top-highlight children from the style
 * values held in mBtn. A style arrives through SetStyle, either as data or as a
 * DynamicButtonStyleSave asset, and each SetStyle call ends by applying the normal look. When the
 * style's thickness is above zero, the state methods also slide animRect vertically with a
 * coroutine: it rests at the thickness, rises by btnHoverHeight on highlight and drops to zero on
 * press. Pointer down and up only flip isPressed, which the normal and highlight methods read to
 * choose the motion.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections;

public class DynamicButtonAnimStates : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// These curves shape the vertical motion in MoveAnimRect, and when one is null the motion is
    /// linear.
    /// </summary>
    [HideInInspector] public AnimationCurve highlightCurve;
    [HideInInspector] public AnimationCurve depressCurve;
    [HideInInspector] public AnimationCurve pressCurve;
    [SerializeField] private DynamicButtonStyleSave defaultButtonStyle;
    [SerializeField] private bool hideShadowOnDisable;
    [SerializeField] public Image btnImgObj;
    [SerializeField] public Image shadowObj;
    [SerializeField] public Image strokeObj;
    [SerializeField] public Image icnObj;
    [SerializeField] public Image hlObjTop;
    [SerializeField] private TextMeshProUGUI textObj;
    [SerializeField] private RectTransform animRect;
    /// <summary>
    /// Seconds each vertical move takes. A value of zero or less skips the tween and snaps to the
    /// target.
    /// </summary>
    [HideInInspector] public float highlightDuration = 0.2f;
    [HideInInspector] public float depressDuration = 0.2f;
    [HideInInspector] public float pressDuration = 0.2f;
    /// <summary>
    /// Extra lift added on top of btnThickness while highlighted. For example, a thickness of 4
    /// plus 4 gives a hover height of 8.
    /// </summary>
    [SerializeField] private float btnHoverHeight = 4;

    /// <summary>
    /// Current style values. Since this is a struct it is a separate copy, so changing it here (see
    /// OverrideShadowCol) does not change the asset it came from.
    /// </summary>
    DynamicButtonData mBtn;
    /// <summary>
    /// Sprite put back on btnImgObj in the normal, highlight and pressed states, which restores it
    /// after the disabled state has swapped it.
    /// </summary>
    private Sprite curBtnSprite;
    private Sprite curFlatCircleSprite;
    private bool isPressed;

    /// <summary>
    /// Uses Unity's object-to-bool conversion, so this is false when no style asset is set or the
    /// asset was destroyed.
    /// </summary>
    public bool HasDefaultStyle => defaultButtonStyle;

    /// <summary>
    /// Handle of the running MoveAnimRect, so a new state can stop it before starting another.
    /// MoveAnimRect sets it back to null when it finishes.
    /// </summary>
    private Coroutine co;

    // using start here so other scripts can set this during awake (ex dynamicbutton)
    void Start()
    {
        if (btnImgObj)
        {
            curBtnSprite = btnImgObj.sprite;
        }
    }

    /// <summary>
    /// Stores the data and shows the normal look at once, so the visuals match the new style
    /// without waiting for an event.
    /// </summary>
    public void SetStyle(DynamicButtonData newButton)
    {
        mBtn = newButton;
        OverrideCurrentButtonSprite(newButton.curBtnSpr);
        curFlatCircleSprite = newButton.curFlatCircleSpr;
        SetButtonNormal();
    }

    public void OverrideCurrentButtonSprite(Sprite spr)
    {
        curBtnSprite = spr;
    }

    /// <summary>
    /// Changes only the stored copy. The new color shows the next time a state method runs.
    /// </summary>
    public void OverrideShadowCol(Color col)
    {
        mBtn.shadowCol = col;
    }

    public void SetDefaultStyle(DynamicButtonStyleSave defaultStyle)
    {
        defaultButtonStyle = defaultStyle;
        SetToDefaultStyle();
    }

    /// <summary>
    /// When no asset is assigned, this builds one at runtime from the DynamicButtonSetup on the
    /// same object and keeps it in defaultButtonStyle, so later calls reuse it instead of copying
    /// again.
    /// </summary>
    public void SetToDefaultStyle()
    {
        if (defaultButtonStyle == null)
        {
            //make default from current setup
            DynamicButtonSetup setup = GetComponent<DynamicButtonSetup>();
            if (setup)
            {
                defaultButtonStyle = ScriptableObject.CreateInstance<DynamicButtonStyleSave>();
                defaultButtonStyle.CopyFromDynamicButtonSetup(setup);
            }
            else
            {
                Debug.LogError("No default style set for button, and no DynamicButtonSetup found to provide one!", gameObject); 
                return;
            }
        }

        SetStyle(new DynamicButtonData(defaultButtonStyle));
    }

    public void SetStyle(DynamicButtonStyleSave newStyle)
    {
        SetStyle(new DynamicButtonData(newStyle));
    }

    #region Button methods
    /// <summary>
    /// Only records the flag. The state methods read isPressed to pick the vertical motion.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
    }

    public void SetButtonNormal()
    {
        SetupElementVisibility();

        if (btnImgObj)
        {
            btnImgObj.color = mBtn.baseCol;            
            btnImgObj.sprite = curBtnSprite;
        }

        if (shadowObj)
        {
            shadowObj.color = mBtn.shadowCol;
        }


        if (strokeObj)
        {
            strokeObj.color = mBtn.strokeCol;
        }

        if (icnObj)
        {
            icnObj.color = mBtn.iconColor;
            icnObj.sprite = mBtn.iconSprite;
            icnObj.gameObject.SetActive(icnObj.sprite != null);
        }

        if (textObj)
        {
            textObj.color = mBtn.textCol;//The color used when the button is in the Normal state.
        }

        if (hlObjTop)
        {
            if (mBtn.style == DynamicBtnStyle.Gradient)
            {
                hlObjTop.color = mBtn.specCol;
            }
        }

        // While the pointer is held, the face eases back up to the resting height. Otherwise it
        // jumps there at once with no tween.
        if (mBtn.btnThickness > 0)
        {
            if (co != null)
            {
                StopCoroutine(co);
            }

            if (isPressed)
            {
                co = StartCoroutine(MoveAnimRect(mBtn.btnThickness, depressDuration, depressCurve));
            }
            else if(animRect)
            {
                animRect.anchoredPosition = new Vector2(0, mBtn.btnThickness);
            }
        }
    }

    public void SetButtonHighlight()
    {
        SetupElementVisibility();

        if (btnImgObj)
        {
            btnImgObj.color = mBtn.highlightCol;
            btnImgObj.sprite = curBtnSprite;
        }

        // The shadow color is set again only when the disabled state may have cleared it.
        if (shadowObj && hideShadowOnDisable)
        {
            shadowObj.color = mBtn.shadowCol;
        }


        if (strokeObj)
        {
            strokeObj.color = mBtn.strokeHighlightCol;
        }

        if (icnObj)
        {
            icnObj.color = mBtn.iconColor;
            icnObj.sprite = mBtn.iconSprite;
        }

        if (textObj)
        {
            textObj.color = mBtn.textCol;
        }

        if (hlObjTop)
        {
            if (mBtn.style == DynamicBtnStyle.Gradient)
            {
                hlObjTop.color = mBtn.specHighlightCol;
            }
        }

        if (mBtn.btnThickness > 0)
        {
            if (co != null)
            {
                StopCoroutine(co);
            }

            // If the pointer is still held, the normal look takes over. It replaces the highlight
            // colors just set and eases back to the resting height instead of lifting.
            if (isPressed)
            {
                SetButtonNormal();
                return;
            }

            co = StartCoroutine(MoveAnimRect(mBtn.btnThickness + btnHoverHeight, highlightDuration, highlightCurve));
        }
    }

    public void SetButtonPressed()
    {
        SetupElementVisibility();

        if (btnImgObj)
        {
            btnImgObj.color = mBtn.pressedCol;            
            btnImgObj.sprite = curBtnSprite;
        }

        if (shadowObj && hideShadowOnDisable)
        {
            shadowObj.color = mBtn.shadowCol;
        }

        if (strokeObj && hideShadowOnDisable)
        {
            strokeObj.color = mBtn.strokePressedCol;
        }

        if (icnObj)
        {
            icnObj.color = mBtn.iconColor;
            icnObj.sprite = mBtn.iconSprite;
        }

        if (textObj)
        {
            textObj.color = mBtn.textCol;
        }

        if (hlObjTop)
        {
            if (mBtn.style == DynamicBtnStyle.Gradient)
            {
                hlObjTop.color = mBtn.specPressedCol;
            }
        }

        if (mBtn.btnThickness > 0)
        {
            if (co != null)
            {
                StopCoroutine(co);
            }

            // Drops the face to y = 0 over pressDuration, for example from 4 down to 0.
            co = StartCoroutine(MoveAnimRect(0, pressDuration, pressCurve));
        }
    }

    /// <summary>
    /// Changes state without a tween: the face snaps to the resting height, and Gradient buttons
    /// show the flat circle sprite instead of the cached one.
    /// </summary>
    public void SetButtonDisabled()
    {
        SetupElementVisibility();

        if (btnImgObj)
        {
            btnImgObj.color = mBtn.disabledCol;
        }

        if (strokeObj)
        {
            strokeObj.color = mBtn.strokeDisabledCol;
        }

        if (icnObj)
        {
            icnObj.color = mBtn.iconDisabledCol;

            if (mBtn.btnSpriteDisabled)
            {
                btnImgObj.sprite = mBtn.btnSpriteDisabled;
            }

            if (mBtn.iconSpriteDisabled)
            {
                icnObj.sprite = mBtn.iconSpriteDisabled;
            }
        }

        if (textObj)
        {
            textObj.color = mBtn.textDisabledCol;
        }

        if (mBtn.style == DynamicBtnStyle.Gradient)
        {
            btnImgObj.sprite = curFlatCircleSprite;

            if (hlObjTop)
            {
                hlObjTop.color = mBtn.specDisabledCol;
            }
        }

        if (mBtn.btnThickness > 0)
        {
            if (co != null)
            {
                StopCoroutine(co);
            }

            animRect.anchoredPosition = new Vector2(0, mBtn.btnThickness);
        }


        // This clear is undone by the normal state, and by the highlight and pressed states when
        // hideShadowOnDisable is set, since they apply mBtn.shadowCol again.
        if (shadowObj && hideShadowOnDisable)
        {
            shadowObj.color = Color.clear;
        }
    }

    /// <summary>
    /// Turns each optional part on or off from the style: the icon when it has a sprite, the stroke
    /// when strokeWidth is above zero, the shadow when the button has thickness, and the top
    /// highlight only for the Gradient style.
    /// </summary>
    private void SetupElementVisibility()
    {
        if (icnObj)
        {
            icnObj.gameObject.SetActive(mBtn.iconSprite != null);
        }

        if (strokeObj)
        {
            strokeObj.gameObject.SetActive(mBtn.strokeWidth > 0);
        }

        if (shadowObj)
        {
            shadowObj.gameObject.SetActive(mBtn.btnThickness > 0);
        }

        if (hlObjTop)
        {
            hlObjTop.gameObject.SetActive(mBtn.style == DynamicBtnStyle.Gradient);
        }
    }

    /// <summary>
    /// Starts from animRect's current position, so a move that was cut off carries on from where it
    /// stopped rather than jumping.
    /// </summary>
    private IEnumerator MoveAnimRect(float targetYPos, float duration, AnimationCurve animCurve = null)
    {
        Vector2 startPos = animRect.anchoredPosition;
        Vector2 endPos = new Vector2(0, targetYPos);
        float t = 0;
        while (t < duration)
        {
            // LerpUnclamped lets a curve that goes past 0..1 carry the face beyond either end.
            animRect.anchoredPosition = Vector2.LerpUnclamped(startPos, endPos, 
                animCurve != null ? animCurve.Evaluate(t/duration) : t / duration);
            // Yields before adding to t, so the first frame shows the start value. smoothDeltaTime
            // evens out frame spikes.
            yield return null;
            t += Time.smoothDeltaTime;
        }
        // Snaps to the exact target, because the loop ends before t/duration reaches 1.
        animRect.anchoredPosition = endPos;
        co = null;
    }
    #endregion
}
