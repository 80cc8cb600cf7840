/*
 * Copies a UI object under cloneParent and animates the copy toward the position and width of a
 * target rectangle, which may belong to a different UI camera. The caller's start callback gets
 * the clone before any motion, and the finish callback gets it once it has landed. The motion runs
 * on AnywhereCoroutine's unmanaged runner, not on this component.
 */
using System.Collections;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ClonedUiAnimator : MonoBehaviour
{
    [SerializeField] RectTransform cloneParent;
    [SerializeField] Camera uiCam;
    [SerializeField] float motionDuration = 1f;

    public GameObject CloneAndMoveUiToMatchRect(GameObject objToClone, RectTransform targetRect, Camera targetRectUiCam, UnityAction<GameObject> onMotionStart, UnityAction<GameObject> onMovementFinished)
    {
        // Instantiate as child of the eventual parent so that we get the correct localRect and localScaling when it moves there
        GameObject cloneObj = Instantiate(objToClone, cloneParent, true);

        // Despite its name, worldPos holds a screen point. It comes from the target's camera and
        // is then mapped into cloneParent's local space through uiCam, so rectangles on different
        // canvases can be matched.
        Vector2 worldPos = RectTransformUtility.WorldToScreenPoint(targetRectUiCam, targetRect.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(cloneParent, worldPos, uiCam, out Vector2 targetPos);

        onMotionStart(cloneObj);

        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(MoveUiElementToPos(cloneObj.transform as RectTransform, targetPos, targetRect.sizeDelta, onMovementFinished));

        return cloneObj;
    }

    IEnumerator MoveUiElementToPos(RectTransform movingObj, Vector2 targetLocalPos, Vector2 targetSizeDelta, UnityAction<GameObject> animComplete)
    {
        Vector2 startPos = movingObj.anchoredPosition;
        Vector3 startScale = movingObj.localScale;
        // Only width drives the scale, applied uniformly. For example, a 200-wide clone heading
        // for a 100-wide target ends at half its starting scale on every axis.
        float scaleMultiplier = targetSizeDelta.x / movingObj.sizeDelta.x;
        Vector3 endScale = startScale * scaleMultiplier;

        // The clock advances by Time.smoothDeltaTime. The last frame inside the loop lerps below
        // 1, so the assignments after the loop snap the clone exactly onto the target.
        for (float t = 0; t < motionDuration; t+= Time.smoothDeltaTime)
        {
            float lerp = t / motionDuration;
            movingObj.anchoredPosition = Vector2.Lerp(startPos, targetLocalPos, lerp);
            movingObj.localScale = Vector3.Lerp(startScale, endScale, lerp);

            yield return null;
        }

        movingObj.anchoredPosition = targetLocalPos;
        movingObj.localScale = endScale;

        animComplete(movingObj.gameObject);
    }
}
