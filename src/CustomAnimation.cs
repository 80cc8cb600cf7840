/*
 * Opens and closes a UI element by fading a CanvasGroup, tinting an Image, sliding its anchors,
 * and optionally lerping its local position and scale. Awake adds whatever component the chosen
 * animations need, then snaps to the closed or open state at full level. Open and Close cancel any
 * running transition and start a coroutine. The coroutine advances a 0-to-1 time by
 * animationSpeed, maps it through animationCurve, and hands the result to RunAnimation each frame.
 * currentTask records the direction, which sets the colour target and whether position and scale
 * move toward the open or the closed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Localization.Api;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomAnimation : MonoBehaviour
{
    public enum CUSTANIMATION
    {
        ANCHORUP,
        ANCHORDOWN,
        ANCHORLEFT,
        ANCHORRIGHT,
        COLOR,
        FADEIN,
        FADEOUT,
        NONE
    }

    enum ANIMTASK
    {
        CLOSE,
        OPEN
    }

    /// <summary>
    /// Direction of the running or last transition; RunAnimation reads it for colour, position and
    /// scale.
    /// </summary>
    ANIMTASK currentTask;

    /// <summary>
    /// Set at the start of a transition, not at its end, so a second Open during an opening does
    /// nothing.
    /// </summary>
    public bool isOpen;

    public CUSTANIMATION openAnimation;
    public CUSTANIMATION closeAnimation;

    public bool animatePos;
    public Vector3 openLocPos;
    public Vector3 closeLocPos;

    public bool animateScale;
    public Vector3 openLocScale;
    public Vector3 closeLocScale;

    public Color openColor;
    public Color closeColor;
    
    public AnimationCurve animationCurve;
    /// <summary>
    /// Progress per second: a value of 2 finishes a transition in about half a second, and 0 leaves
    /// the coroutine looping without progress.
    /// </summary>
    public float animationSpeed;

    TMPro.TMP_Text text;
    Image image;
    CanvasGroup canvasGroup;

    RectTransform rectTransform;

    public bool closeOnStart = true;
    public Button buttonOption = null;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        image = GetComponent<Image>();
        text = GetComponent<TMPro.TextMeshProUGUI>();
        canvasGroup = GetComponent<CanvasGroup>();

        // A CanvasGroup is added only when a fade is configured, because RunAnimation writes its
        // alpha.
        if (openAnimation.Equals(CUSTANIMATION.FADEIN)
            || openAnimation.Equals(CUSTANIMATION.FADEOUT)
            || closeAnimation.Equals(CUSTANIMATION.FADEIN)
            || closeAnimation.Equals(CUSTANIMATION.FADEOUT))
        {
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        // For colour animations, an Image is added only when neither an Image nor a text component
        // exists.
        if (openAnimation.Equals(CUSTANIMATION.COLOR)
            || closeAnimation.Equals(CUSTANIMATION.COLOR))
        {
            if (image == null
                && text == null)
            {
                image = gameObject.AddComponent<Image>();
            }
        }

        // Initial animation method
        InitializeAnimation();
    }

    public void InitializeAnimation()
    {
        // Runs the starting state at level 1, so the element appears fully closed or fully open on
        // the first frame, with no transition.
        if (closeOnStart)
        {
            currentTask = ANIMTASK.CLOSE;
            isOpen = false;
            RunAnimation(closeAnimation, 1.0f);
        }
        else
        {
            currentTask = ANIMTASK.OPEN;
            isOpen = true;
            RunAnimation(openAnimation, 1.0f);
        }
    }

    public void Open()
    {
        if (!isOpen)
        {
            // Stopping coroutines lets an opening interrupt a closing that is under way, starting
            // from the element's current state.
            StopAllCoroutines();
            currentTask = ANIMTASK.OPEN;
            StartCoroutine(IE_RunAnimation(openAnimation));
            isOpen = true;
        }
    }

    public void Close()
    {
        if (isOpen)
        {
            StopAllCoroutines();
            currentTask = ANIMTASK.CLOSE;
            StartCoroutine(IE_RunAnimation(closeAnimation));
            isOpen = false;
        }
    }

    /// <summary>
    /// Anchors and pivot get the same value so the element sits flush against that edge: 0 puts it
    /// at the bottom and 1 at the top.
    /// </summary>
    void SetVerticalAnchor(float destination)
    {
        rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, destination);
        rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, destination);
        rectTransform.pivot = new Vector2(rectTransform.pivot.x, destination);
    }

    /// <summary>
    /// Same for the horizontal axis: 0 is the left edge and 1 the right.
    /// </summary>
    void SetHorizontalAnchor(float destination)
    {
        rectTransform.anchorMin = new Vector2(destination, rectTransform.anchorMin.y);
        rectTransform.anchorMax = new Vector2(destination, rectTransform.anchorMax.y);
        rectTransform.pivot = new Vector2(destination, rectTransform.pivot.y);
    }

    /// <summary>
    /// Sets a state directly, without a coroutine. With animatePos, ANCHORLEFT uses level as the
    /// weight from openLocPos toward closeLocPos, and other animations use 1 - level. Only the
    /// horizontal cases move the anchors.
    /// </summary>
    public void ForceAnchor(CUSTANIMATION animation, float level)
    {
        if (animatePos)
        {
            rectTransform.anchoredPosition3D = Vector3.Lerp(openLocPos, closeLocPos, ((animation.Equals(CUSTANIMATION.ANCHORLEFT)) ? level : 1.0f - level));
        }

        switch (animation)
        {
            case CUSTANIMATION.ANCHORUP:
                break;
            case CUSTANIMATION.ANCHORDOWN:
                break;
            case CUSTANIMATION.ANCHORLEFT:
                SetHorizontalAnchor(1.0f - level);
                break;
            case CUSTANIMATION.ANCHORRIGHT:
                SetHorizontalAnchor(level);
                break;
            default:
                break;
        }
    }

    void SetAnchor(CUSTANIMATION animation, float level)
    {
        switch (animation)
        {
            // ANCHORUP at level 1 pins the element to the top and ANCHORDOWN at level 1 pins it to
            // the bottom; LEFT and RIGHT mirror this horizontally.
            case CUSTANIMATION.ANCHORUP:
                SetVerticalAnchor(level);
                break;
            case CUSTANIMATION.ANCHORDOWN:
                SetVerticalAnchor(1.0f - level);
                break;
            case CUSTANIMATION.ANCHORLEFT:
                SetHorizontalAnchor(1.0f - level);
                break;
            case CUSTANIMATION.ANCHORRIGHT:
                SetHorizontalAnchor(level);
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Lerps from the image's current colour, not a fixed start, so repeated frames close in on the
    /// target and level 1 lands on it exactly.
    /// </summary>
    void SetColor(float level, Color color)
    {
        if(image != null)
        {
            image.color = Color.Lerp(image.color, color, level);
        }
    }

    void RunAnimation(CUSTANIMATION animation, float level )
    {
        switch (animation)
        {
            // FADEIN sets alpha to level and makes the optional button clickable from the first
            // frame; FADEOUT sets alpha to 1 - level and blocks the button at once.
            case CUSTANIMATION.FADEIN:
                canvasGroup.alpha = level;
                if(buttonOption != null)
                {
                    buttonOption.interactable = true;
                     buttonOption.targetGraphic.raycastTarget = true;
                }
                break;
            case CUSTANIMATION.FADEOUT:
               canvasGroup.alpha = 1.0f - level;
               if(buttonOption != null)
               {
                   buttonOption.interactable = false;
                   buttonOption.targetGraphic.raycastTarget = false;
               }
               break; 
            case CUSTANIMATION.COLOR:
                switch (currentTask)
                {
                    case ANIMTASK.CLOSE:
                        SetColor(level, closeColor);
                        break;
                    case ANIMTASK.OPEN:
                        SetColor(level, openColor);
                        break;
                }
                break;
            case CUSTANIMATION.ANCHORUP:
                SetAnchor(animation, level);
                break;
            case CUSTANIMATION.ANCHORDOWN:
                SetAnchor(animation, level);
                break;
            case CUSTANIMATION.ANCHORLEFT:
                SetAnchor(animation, level);
                break;
            case CUSTANIMATION.ANCHORRIGHT:
                SetAnchor(animation, level);
                break;
            default:
                break;
        }

        // The weight toward the open value is level when opening and 1 - level when closing, so a
        // close at level 1 ends at closeLocPos and closeLocScale.
        if (animatePos)
        {
            rectTransform.anchoredPosition3D = Vector3.Lerp(closeLocPos, openLocPos, ((currentTask.Equals(ANIMTASK.OPEN)) ? level : 1.0f - level));
        }
        if (animateScale)
        {
            rectTransform.localScale = Vector3.Lerp(closeLocScale, openLocScale, ((currentTask.Equals(ANIMTASK.OPEN)) ? level : 1.0f - level));
        }
    }

    IEnumerator IE_RunAnimation(CUSTANIMATION animation)
    {
        float time = 0f;

        while (time < 1f)
        {
            // Update the time used by the lerp function.
            time += Time.deltaTime * animationSpeed;

            // Time is advanced before the curve is evaluated, so the first frame is already past 0
            // and the last frame uses the first time value of 1 or more.
            RunAnimation(animation, animationCurve.Evaluate(time));

            yield return null;
        }
    }
}
