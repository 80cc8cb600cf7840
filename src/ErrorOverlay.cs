using UnityEngine;
using LANNOLIX.Localization;

/// <summary>
/// Overlay telling the player what went wrong and what to do next; the texts are set before it opens.
/// </summary>
public class ErrorOverlay : OverlayScreenGroup
{
    [SerializeField] private LocText errorLocText;
    [SerializeField] private LocText userActionLocText;

    public void SetErrorLocText(string locId)
    {
        if (errorLocText)
        {
            errorLocText.SetTextByID(locId);
        }
    }

    public void SetErrorLocTextFormat(string locId, params object[] args)
    {
        if (errorLocText)
        {
            errorLocText.SetTextByIDFormat(locId, args);
        }
    }

    public void SetUserActionLocText(string locId)
    {
        if (userActionLocText)
        {
            userActionLocText.SetTextByID(locId);
        }
    }

    /// <summary>Shows the text as given, without looking it up.</summary>
    public void SetUserActionLocTextDirect(string text)
    {
        if (userActionLocText)
        {
            userActionLocText.SetTextDirect(text);
        }
    }
}
