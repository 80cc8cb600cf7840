/*
 * Slides a UI element between a lowered and a raised anchored Y in a coroutine; Raise or Lower
 * stops any running move and continues from the current position.
 */
using System.Collections;
using LANNOLIX.Extensions;
using UnityEngine;

public class BackButtonMover : MonoBehaviour
{
    [SerializeField]
    private float raisedHeight = 400f;

    [SerializeField]
    private float loweredHeight;

    [SerializeField]
    private float duration = 0.5f;

    private RectTransform myRect;
    private Coroutine currMotion;

    private void Awake()
    {
        myRect = (RectTransform) transform;
    }

    public void Raise()
    {
        StopMotion();
        currMotion = StartCoroutine(MoveButton(loweredHeight, raisedHeight, myRect.anchoredPosition.y));
    }

    public void Lower()
    {
        StopMotion();
        currMotion = StartCoroutine(MoveButton(raisedHeight, loweredHeight, myRect.anchoredPosition.y));
    }

    private void StopMotion()
    {
        if (currMotion != null)
        {
            StopCoroutine(currMotion);
        }

        currMotion = null;
    }

    private IEnumerator MoveButton(float startPosY, float endPosY, float currPosY)
    {
        // Time scales with the remaining distance: with lowered 0, raised 400, duration 0.5 and Y
        // 100, raising gives InverseLerp(400, 0, 100) = 0.75, so 0.375 seconds.
        var percentageComplete = Mathf.InverseLerp(endPosY, startPosY, currPosY);
        var totalDuration = percentageComplete * duration;

        for (var t = 0f; t < totalDuration; t += Time.smoothDeltaTime)
        {
            myRect.SetAnchoredPosY(Mathf.Lerp(currPosY, endPosY, t / totalDuration));
            yield return null;
        }

        // Snaps to the target, also when the loop ran zero times because the element was already
        // there.
        myRect.SetAnchoredPosY(endPosY);
    }
}
