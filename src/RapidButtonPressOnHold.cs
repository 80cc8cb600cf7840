/*
 * Repeats a button's onClick while a pointer is held on it. The delay shrinks from maxDelay toward
 * minDelay along delayChangeCurve as the hold time approaches maxHoldDuration. Releasing the
 * pointer or moving it off the button stops the coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

[RequireComponent(typeof(Button))]
public class RapidButtonPressOnHold : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [Header("Hover over variables for info")]

    [Tooltip("Longest time (seconds) between button clicks. First invocation will happen after this long.")]
    public float maxDelay = 0.5f;

    [Tooltip("Shortest time (seconds) between button clicks. After holding for maxHoldDuration, invocation should happen after this long.")]
    public float minDelay = 0.1f;

    [Tooltip("After this long (seconds), button will be invoked at minDelay rate")]
    public float maxHoldDuration = 4.0f;
    Button buttonToInvoke;

    [Tooltip("Curve defines how the delay changes from max to min from 0 seconds held to maxHoldDuration seconds held. Should be [0,1] on both X and Y axes.")]
    public AnimationCurve delayChangeCurve;
    bool isHolding = false;
    Coroutine rapidInvokeCoroutine;
    void Awake()
    {
        buttonToInvoke = GetComponent<Button>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Each press starts a fresh coroutine, and its hold time starts at zero.
        rapidInvokeCoroutine = StartCoroutine(AcceleratingInvoke());
        isHolding = true;
    }

    void StopRapidInvokeCoroutine()
    {
        if (rapidInvokeCoroutine != null)
        {
            StopCoroutine(rapidInvokeCoroutine);
            rapidInvokeCoroutine = null;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        StopRapidInvokeCoroutine();
        isHolding = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopRapidInvokeCoroutine();
        isHolding = false;
    }

    /// <summary>
    /// The hold time counts both frame time and each wait. InverseLerp clamps to the 0–1 range, so
    /// after maxHoldDuration the curve is read at 1. For example, a curve value of 0.5 with the
    /// default delays gives Lerp(0.5, 0.1, 0.5) = 0.3 s.
    /// </summary>
    private IEnumerator AcceleratingInvoke()
    {
        float holdDuration = 0;
        yield return null; //Make sure we don't get some weird double OnPointerDown weirdness (i.e. hold for just under maxHoldDuration at start)

        while (isHolding)
        {
            holdDuration += Time.deltaTime;

            float lerpVal = Mathf.InverseLerp(0, maxHoldDuration, holdDuration);
            float currDelay = Mathf.Lerp(maxDelay, minDelay, delayChangeCurve.Evaluate(lerpVal));
            yield return new WaitForSeconds(currDelay);
            holdDuration += currDelay;
            // The hold is checked again after the wait, so a release during the wait prevents one
            // more click.
            if (isHolding)
            {
                // If the button turns non-interactable or inactive, repeating ends for this press,
                // and a new press is needed to start again.
                if (!buttonToInvoke.interactable || !buttonToInvoke.IsActive())
                {
                    yield break;
                }
                buttonToInvoke.onClick.Invoke();
            }
        }
    }
}
