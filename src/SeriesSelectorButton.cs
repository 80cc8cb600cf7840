/*
 * One button in a series selector. It is set up either from a filter and title text with no logo,
 * or from an expansion whose logo is loaded and whose title is left blank. Both set up a progress
 * bar and store the filter and the selector, which a click passes back through
 * ShowExpansionsForSeries.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SeriesSelectorButton : MonoBehaviour {
    [SerializeField] private ExpansionLogoLoader logo;
    [SerializeField] private Image logoImg;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private RectTransform progressBarRT;
    [SerializeField] private CanvasGroup progressBarVis;
    private ExpandableSeriesSelector selectionManager;
    private ShopPageExpansionData.CardSeries seriesFilter;
    
    public void Initialize(ExpandableSeriesSelector newManager, int index, ShopPageExpansionData.CardSeries filter, string text, float pct = -1) {
        seriesFilter = filter;
        titleText.text = text;
        selectionManager = newManager;
        SetLogoImage(null);
        SetProgressBar(pct);
    }

    public void Initialize(ExpandableSeriesSelector newManager, int index, ExpansionSelection seriesData, float pct = -1) {
        seriesFilter = seriesData.seriesId;
        titleText.text = "";
        selectionManager = newManager;
        logo.Load(seriesData.expansionId);
        SetProgressBar(pct);
    }

    /// <summary>
    /// A null sprite leaves the current sprite in place and hides the image by setting its alpha to
    /// 0.
    /// </summary>
    private void SetLogoImage(Sprite logo) {
        if (logo != null){
            logoImg.sprite = logo;
        }else{
            logoImg.SetAlpha(0f);
        }
    }

    /// <summary>
    /// A negative pct, such as the default -1, hides the bar. Otherwise the right anchor moves to
    /// pct, and the zero sizeDelta makes the bar follow its anchors; for example, 0.4 puts its
    /// right edge at 40% of the parent.
    /// </summary>
    private void SetProgressBar(float pct) {
        if (pct >= 0) {
            progressBarRT.SetAnchorMaxX(pct);
            progressBarRT.sizeDelta = Vector2.zero;
        } else {
            progressBarVis.alpha = 0f;
        }
    }
    
    public void OnClick() {
        selectionManager.ShowExpansionsForSeries(seriesFilter);
    }
}
