using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using System.Collections;

// Phrase display logic
public class SelectedPhraseDisplay : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private LocText phraseDisplay;

    [UnityEngine.SerializeField]
    private AnimatedSetActive activeSetter;

    /// <summary>
    /// Shows the phrase one frame later. The object is not activated here, so it must already be
    /// active for the text to appear.
    /// </summary>
    public void Show(string phraseLocId)
    {
        UpdatePhrase(phraseLocId);
    }

    /// <summary>
    /// Hide clears the text and deactivates the object one frame later. The empty id selects the
    /// clearing branch in IE_DisablePhrase.
    /// </summary>
    public void Hide()
    {
        DisablePhrase("");
    }

    private void UpdatePhrase(string phraseLocId)
    {
        // Runs on the shared coroutine host, not on this component, so the coroutine keeps running
        // even when this object is inactive.
        AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_UpdatePhrase(phraseLocId));
    }

    private void DisablePhrase(string phraseLocId)
    {
        AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(IE_DisablePhrase(phraseLocId));
    }

    private IEnumerator IE_UpdatePhrase(string phraseLocId)
    {
        yield return null; // Wait a frame to appear
        phraseDisplay.SetTextByID(phraseLocId);
    }

    // This exists to clear the phrase when disabling to clear the row render space
    // Flickering can occur without it
    private IEnumerator IE_DisablePhrase(string phraseLocId)
    {
        if (string.IsNullOrEmpty(phraseLocId))
        {
            phraseDisplay.SetTextDirect("");
        }
        else
        {
            phraseDisplay.SetTextByID(phraseLocId);
        }
        yield return null; // Need to wait a frame to clear render space
        gameObject.SetActive(false);
    }
}
