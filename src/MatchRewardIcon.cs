/*
 * Animates a reward icon that, the first time its parent changes, flies from its current position
 * to the local origin of its new parent. It drifts sideways by a random offset and scales by the
 * same curve value. Later parent changes are ignored.
 */
using System.Collections;
using UnityEngine;

public class MatchRewardIcon : MonoBehaviour
{
    public float durationInSeconds = 1.5f;
    public float offsetRange = 1f;
    public AnimationCurve curve;

    private Vector3 startPos;
    private float xOffset;

    private int parentChangedCount = 0;

    public void Start()
    {
        xOffset = Random.Range(-offsetRange, offsetRange);
    }

    void OnTransformParentChanged()
    {
        if (parentChangedCount == 0)
        {
            startPos = transform.localPosition;
            StartCoroutine(FlyToPosition(Vector3.zero));
        }
        parentChangedCount++;
    }

    /// <summary>
    /// For example, at normalizedT 0.5 with a curve value of 0.8 and xOffset 0.5, the icon is
    /// halfway there, shifted 0.4 in x and at 0.8 scale.
    /// </summary>
    private IEnumerator FlyToPosition(Vector3 targetPos)
    {
        for (float t = 0; t < durationInSeconds; t += Time.smoothDeltaTime)
        {
            var normalizedT = t / durationInSeconds;
            var curveScale = curve.Evaluate(normalizedT);

            var newPos = Vector3.Lerp(startPos, Vector3.zero, normalizedT);
            newPos.x += xOffset * curveScale;
            transform.localPosition = newPos;
            transform.localScale = Vector3.one * curveScale;
            yield return null;
        }
    }
}
