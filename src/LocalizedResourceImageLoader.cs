/*
 * Loads a localized sprite from Resources into the inherited image by filling resourcesPath with a
 * language code. Start hides the image until LocalizationManager exists, then loads once and
 * subscribes so that each locale change reloads the sprite. OnDestroy unsubscribes and recycles
 * the listener command. LoadImage tries the full language code, then its first two characters,
 * then "en".
 */
using System;
using System.Collections;
using LANNOLIX.Commands;
using LANNOLIX.EventDispatch;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedResourceImageLoader : ResourceImageLoader
{
    /// <summary>
    /// Language specific filepath string
    /// </summary>
    /// <example>{0}/Images/bug_prompt_body_text/png</example>
    /// <remarks>format parameter {0} is the language locale</remarks>
    [SerializeField]
    protected string resourcesPath;

    private IParamCommand<CommandEvent<LocalizationEvent>> _onLocaleChange;

    #region UnityMessages

    private IEnumerator Start()
    {
        // Disable image while localization is being interpreted in case we can't load the right image.
        if (image != null)
        {
            // The image stays disabled while the coroutine spins frame by frame waiting for
            // LocalizationManager.
            image.enabled = false;
        }
        while (!LocalizationManager.Instance)
        {
            yield return null;
        }
        if (image != null)
        {
            image.enabled = true;
        }

        LoadImage();

        // The handler receives the component as self and reloads the image on every LOCALE_CHANGE
        // event.
        _onLocaleChange = EventListener<LocalizationEvent>.Obtain(
            this,
            (self, evt) => { self.LoadImage(); });
        LocalizationManager.Instance.Subscribe(LocalizationEvent.LOCALE_CHANGE, _onLocaleChange);
    }

    private void OnDestroy()
    {
        // Unsubscribes only if the manager still exists, but the command is recycled and cleared
        // either way.
        if (LocalizationManager.Instance != null && _onLocaleChange != null)
        {
            LocalizationManager.Instance.Unsubscribe(
                LocalizationEvent.LOCALE_CHANGE,
                _onLocaleChange);
        }

        if (_onLocaleChange != null)
        {
            _onLocaleChange.Recycle();
            _onLocaleChange = null;
        }
    }

    #endregion

    private void LoadImage()
    {
        // An empty resourcesPath leaves the current sprite as it is.
        if (!string.IsNullOrEmpty(resourcesPath))
        {
            string language = "";
            if (LocalizationManager.Instance)
            {
                language = LocalizationManager.Instance.GetCurrentLanguage();
            }

            bool imageLoaded = false;
            if (!string.IsNullOrEmpty(language))
            {
                imageLoaded = Load(string.Format(resourcesPath, language));
                // Falls back to the first two characters when the full code fails; for example,
                // "pt-BR" is tried first and then "pt".
                if (!imageLoaded && language.Length > 2)
                {
                    imageLoaded = Load(string.Format(resourcesPath, language.Substring(0, 2)));
                }
            }

            if (!imageLoaded)
            {
                // Falls back to "en" when no language is available or neither attempt found a
                // sprite.
                Load(string.Format(resourcesPath, "en"));
            }
        }
    }
}
