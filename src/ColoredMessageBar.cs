/*
 * Picks the background for the given MessageBarBgState through the asset swapper, then passes the
 * text or localization ID to the base setup. Tap dismissal is never requested here, so it stays
 * off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColoredMessageBar : CentralMessageBar {
    [SerializeField]
    private PlayerBasedAssetSwap assetSwapper;

    public void SetupColoredMessageBar(MessageBarBgState bgState, string text, Button.ButtonClickedEvent doneButtonAction, float screenYpercent = 0.5f, bool closeBarOnClick = true)
    {
        assetSwapper.SetAssetForPlayer(bgState);

        Setup(text, doneButtonAction, screenYpercent, closeBarOnClick);
    }

    public void SetupColoredMessageBar(MessageBarBgState bgState, string textLocID, object[] textLocArgs, Button.ButtonClickedEvent doneButtonAction, float screenYpercent = 0.5f, bool closeBarOnClick = true)
    {
        assetSwapper.SetAssetForPlayer(bgState);

        Setup(textLocID, textLocArgs, doneButtonAction, screenYpercent, closeBarOnClick);
    }
}
