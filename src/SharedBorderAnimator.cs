/*
 * Slides a VerticalSharedRectBorder along a curve between a closed fraction and an open fraction.
 * Open and Close stop any running slide, set isOpen at once and start a new slide from the
 * border's current position, so a reversal midway continues from where the border is. The slide
 * time scales with the distance left, and after the last frame the border is set exactly to the
 * end value.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(VerticalSharedRectBorder))]
public class SharedBorderAnimator : MonoBehaviour
{
    [SerializeField, Range(0,1)] private float OpenPercent = 1f;
    [SerializeField, Range(0,1)] private float ClosedPercent = 0f;
    [SerializeField] private float transitionDuration = .5f;
    [SerializeField] private AnimationCurve transitionCurve;

    private VerticalSharedRectBorder borderController;
    private Coroutine activeMotion;
    private bool isOpen;

    private void Awake()
    {
        borderController = GetComponent<VerticalSharedRectBorder>();
    }

    public bool IsOpen => isOpen;

    private void StopActiveMotion()
    {
        if (activeMotion != null)
        {
            StopCoroutine(activeMotion);
        }

        activeMotion = null;
    }

    public void Open()
    {
        StopActiveMotion();
        
        isOpen = true;
        activeMotion = StartCoroutine(
            MoveCo(ClosedPercent, OpenPercent, borderController.CurrBorderPosition));
    }

    public void Close()
    {
        StopActiveMotion();

        isOpen = false;
        activeMotion = StartCoroutine(
            MoveCo(OpenPercent, ClosedPercent, borderController.CurrBorderPosition));
    }

    public void Toggle()
    {
        if (isOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    private IEnumerator MoveCo(float startPos, float endPos, float currPos)
    {
        // Determine how long the slide should take based on how close we are to the end state 
        var realDuration = transitionDuration * Mathf.InverseLerp(endPos, startPos, currPos);

        // For example, with closed 0 and open 1, calling Open with the border at 0.25 gives
        // InverseLerp(1, 0, 0.25) = 0.75, so 0.375 s of the 0.5 s default. If the border is
        // already at the end, the loop is skipped.
        for (float t = 0; t < realDuration; t += Time.smoothDeltaTime)
        {
            borderController.SetBorderPosition(Mathf.Lerp(currPos, endPos, transitionCurve.Evaluate(t / realDuration)));
            yield return null;
        }

        borderController.SetBorderPosition(endPos);
    }
}
