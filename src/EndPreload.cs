using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
///     Cleans up the preload object and removes itself when the sceneName is loaded
/// </summary>
public class EndPreload : MonoBehaviour
{
    /// <summary>
    /// Seconds for the transition image fade.
    /// </summary>
    private const float FADE_OUT_TIME = 0.25f;

    public string sceneName = "";
    public RawImage transitionImage;

    private bool skipIntro = true;

    private void Start()
    {
        Application.backgroundLoadingPriority = ThreadPriority.High;
        // Hold onto this manager and all pin objects until we're sure we don't need them. This will include the transition image.
        DontDestroyOnLoad(this);

        StartCoroutine(LoadScene());
    }

    private bool IsClickDown()
    {
        return Input.GetMouseButtonDown(0);
    }

    /// <summary>
    /// Waits up to seconds; a click ends the wait early, but only after minSeconds have passed.
    /// </summary>
    private IEnumerator WaitForSecondsOrClick(float minSeconds, float seconds)
    {
        float ticker = 0;
        while (ticker < seconds)
        {
            if (ticker > minSeconds && IsClickDown())
            {
                break;
            }

            yield return null;

            ticker += Time.deltaTime;
        }
    }

    public IEnumerator LoadScene()
    {
        if (!skipIntro)
        {
            // Because min equals max, a click cannot shorten this wait.
            yield return WaitForSecondsOrClick(0.5f, 0.5f);
        }

        yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // Preload is unloaded only once the target scene has finished loading additively.
        SceneManager.UnloadSceneAsync("Preload");

        yield return TransitionOut();

        Destroy(gameObject);
    }

    private IEnumerator TransitionOut()
    {
        Tweener tweener = DOTween.ToAlpha(() => transitionImage.color, value => transitionImage.color = value, 0f, FADE_OUT_TIME);

        // Polls until the tween completes or is killed.
        while (tweener.active)
        {
            yield return null;
        }
    }
}
