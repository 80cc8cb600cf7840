/*
 * Fades hex images one at a time in random order, each from a randomly dimmed startColor down to
 * endColor. TimelineAnim draws images without repeats until the pool is empty, then refills it.
 * Each draw starts its own FadeAnim, so fades overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubMenuBGAnim : MonoBehaviour
{
    [SerializeField]
    private float fadeDuration = 2.5f;
    [SerializeField]
    private Color startColor = Color.white;
    [SerializeField]
    private Color endColor = new Color(1f, 1f, 1f, 0f);
    [SerializeField]
    Image[] hexImages;
    [SerializeField]
    AnimationCurve fadeCurve;
    YieldInstruction waitForEndOfFrame = new WaitForEndOfFrame();
    List<Image> hexList;

    private void OnEnable()
    {
        ResetAnimation();
        StartCoroutine(TimelineAnim());
    }

    private void OnDisable()
    {
        ResetAnimation();
    }

    void ResetAnimation()
    {
        hexList = new List<Image>(hexImages);
        StopAllCoroutines();

        foreach (Image hexImage in hexImages)
        {
            hexImage.color = endColor;
        }
    }

    IEnumerator TimelineAnim()
    {
        while (true)
        {
            // With the default 2.5 s duration, a new fade starts every 0.5 to 1.25 s, so about two
            // to five fades run at once.
            yield return new WaitForSeconds(Random.Range(fadeDuration * .2f, fadeDuration * .5f));

            int randIndex = Random.Range(0, hexList.Count);

            StartCoroutine(FadeAnim(hexList[randIndex]));

            hexList.RemoveAt(randIndex);

            if (hexList.Count == 0)
            {

                hexList = new List<Image>(hexImages);

            }
        }
    }

    IEnumerator FadeAnim(Image img)
    {
        float randomAlpha = Random.Range(.75f, 1.0f);

        Color newStartCol = new Color(startColor.r, startColor.g, startColor.b, startColor.a * randomAlpha);

        // time / fadeDuration runs from 0 toward 1 along fadeCurve. The loop stops just short of
        // 1, so the final line sets the exact endColor.
        for (float time = 0f; time < fadeDuration; time += Time.deltaTime)
        {
            img.color = Color.Lerp(newStartCol, endColor, fadeCurve.Evaluate(time / fadeDuration));

            yield return waitForEndOfFrame;
        }

        img.color = endColor;
    }
}
