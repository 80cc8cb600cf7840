/*
 * Fills a two-line overlay header and swaps its background asset, chosen either by a
 * MessageBarBgState or by a player. Each line's text goes through its LocText component when one
 * is attached, and otherwise is set directly on the TextMeshPro field. The subheader object is
 * hidden when its string is null or empty.
 */
using TMPro;
using LANNOLIX.Localization;
using UnityEngine;

public class CardDisplayOverlayHeader : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private TextMeshProUGUI subheaderText;
    [SerializeField] private PlayerBasedAssetSwap assetSwapper;

    public void SetupHeader(string headerStr, string subheaderStr, MessageBarBgState bgState) {
        SetupHeaderText(headerStr, subheaderStr);
        assetSwapper.SetAssetForPlayer(bgState);
    }
    
    public void SetupHeader(string headerStr, string subheaderStr, PlayerID player)
    {
        SetupHeaderText(headerStr, subheaderStr);
        assetSwapper.SetAssetForPlayer(player);
    }

    private void SetupHeaderText(string headerStr, string subheaderStr) {
        LocText localizableHeaderTxt = headerText.gameObject.GetComponent<LocText>();
        if (localizableHeaderTxt != null) {
            localizableHeaderTxt.SetTextDirect(headerStr);
        } else {
            headerText.text = headerStr;
        }

        LocText localizableSubheaderTxt = subheaderText.gameObject.GetComponent<LocText>();
        if (localizableSubheaderTxt != null) {
            localizableSubheaderTxt.SetTextDirect(subheaderStr);
        } else {
            subheaderText.text = subheaderStr;
        }
        
        // Set after the text, so an empty subheader never takes up space even though its text
        // field was written.
        subheaderText.gameObject.SetActive(!string.IsNullOrEmpty(subheaderStr));
    }
}
