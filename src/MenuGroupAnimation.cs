// The game's own UI: fades a menu group in when opened and out when closed.
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class MenuGroupAnimation : MonoBehaviour
{
    [SerializeField] private float duration = 0.25f;

    public bool isOpen;

    private Coroutine fade;

    public void Open()
    {
        isOpen = true;
        gameObject.SetActive(true);
        FadeTo(1f, false);
    }

    /// <summary>
    /// Fades out and deactivates the group; forced, it does so at once.
    /// </summary>
    public void Close(bool force = false)
    {
        isOpen = false;
        FadeTo(0f, force);
    }

    private void FadeTo(float alpha, bool instant)
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        if (fade != null) StopCoroutine(fade);
        fade = null;
        if (instant || duration <= 0f || !isActiveAndEnabled)
        {
            group.alpha = alpha;
            if (!isOpen) gameObject.SetActive(false);
            return;
        }
        fade = StartCoroutine(Fade(group, alpha));
    }

    private IEnumerator Fade(CanvasGroup group, float alpha)
    {
        float start = group.alpha;
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            group.alpha = Mathf.Lerp(start, alpha, t / duration);
            yield return null;
        }
        group.alpha = alpha;
        fade = null;
        if (!isOpen) gameObject.SetActive(false);
    }
}
