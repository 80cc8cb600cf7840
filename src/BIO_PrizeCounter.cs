/*
 * Shows one player's prize count and plays an animation for the direction of each change.
 * UpdatePrizeCount compares the new count with the last one it received: it plays the up animation
 * when the count rose, the down animation when it fell, and none when it stayed the same.
 * SetVisibility(false) switches the text to the zero-prize look, and SetVisibility(true) changes
 * nothing.
 */
using LANNOLIX;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Localization;
using LANNOLIX.TimedUtils;

using UnityEngine;
using UnityEngine.UI;

public class BIO_PrizeCounter : BIO_SidebarElement {
    [SerializeField] string initText = "0";

    [SerializeField] LocText prizeCountDisplay;
    [SerializeField] Animation prizeChangeanim;

    [SerializeField] Material zeroPrizeCardsFontMat = null;
    [SerializeField] Color zeroPrizeCardsCol = Color.grey;

    /// <summary>
    /// Starts at 0, so a first update to any positive count plays the up animation.
    /// </summary>
    int currCount;
    
    public override void Initialize() {
        prizeCountDisplay.SetTextDirect(initText);
    }

    public void UpdatePrizeCount(int newCount) {
        prizeCountDisplay.SetTextDirect(newCount.ToString());
        if (newCount > currCount) {
            prizeChangeanim.Play("BIO_ScoreChange_Up");
        }
        else if (newCount < currCount) {
            prizeChangeanim.Play("BIO_ScoreChange_Down");
        }

        currCount = newCount;
    }
    
    public void SetVisibility(bool isVisible) {
        if (!isVisible) {
            prizeChangeanim.Play("BIO_ScoreChange_Zero");
            prizeCountDisplay.GetGraphic().material = zeroPrizeCardsFontMat;
            prizeCountDisplay.GetGraphic().color = zeroPrizeCardsCol;
        }
    }
}
