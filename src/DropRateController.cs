/*
 * Fills one rate entry from a drop table chance: it sets the localized description, and on the
 * row's first entry it hides the extra rate text with zero alpha.
 */
using SharedLogicUtils.source.Booster;
using LANNOLIX.Localization;
using UnityEngine;
using SharedLogicUtils;

public class DropRateController : MonoBehaviour
{
    public LocText descriptionTxt;
    public LocText additionalDropRateTxt;
    public ThumbnailAssetBundleLoader iconGraphicsLoader;

    public void Init(DropTableChance data, bool firstItem)
    {
        descriptionTxt.SetTextByIDFormat(data.locId, "");
        additionalDropRateTxt.GetGraphic().SetAlpha(firstItem ? 0 : 1);
    }
}
