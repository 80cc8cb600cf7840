/*
 * Builds one ability row in a modal option list from an AbilityOptionSetupData, after base.Setup
 * has filled the shared parts. It picks the name and description from localization override IDs or
 * the card's data row and sizes the title bar for either a VSTAR power or a default ability. It
 * also swaps the power-bar sprites for the usable or unusable state. The ability tag icon is shown
 * "on" or "off" according to usability and passivity. Each tag sprite is loaded once by a
 * coroutine from a language-specific asset bundle and stored in static fields shared by every
 * instance, with the setup data's sprite as the fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CardDatabase.DataAccess;
using MatchLogic;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;

public class AbilityOption : CardActionOption
{
    public class AbilityOptionSetupData : CardActionOptionSetupData
    {
        public CardActionDataRow ActionInfo { get; private set; }
        public MatchAction GameAction { get; private set; }
        public bool IsPassive { get; private set; }
        public PassiveAction PassiveAction { get; private set; }

        /// <summary>
        /// Keeps the ability-specific values and passes the shared ones to the base constructor.
        /// </summary>
        public AbilityOptionSetupData(Card3D card, bool canUse, Action<Card3D, MatchAction> onClick, AttackEntryAssetRegistry.ActionEntryInfo visualData, bool hasDescText, CardActionDataRow actionInfo, MatchAction gameAction, PassiveAction passiveAction, bool useDirectly) : base(card, canUse, onClick, visualData, hasDescText, useDirectly)
        {
            ActionInfo = actionInfo;
            GameAction = gameAction;
            PassiveAction = passiveAction;
        }

        /// <summary>
        /// Tells the drawer to treat this entry as an ability button.
        /// </summary>
        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.AbilityButton;
        }
    }

    [Header("Ability Items")]
    [SerializeField] protected Image abilityIcon;
    [SerializeField] protected RectTransform abilityNameRT;

    /// <summary>
    /// These are shared by all instances, so one successful load serves every row. Unity treats a
    /// null or destroyed sprite as false, so a cache that is still null makes the next request load
    /// again.
    /// </summary>
    private static Sprite abilityTagOnCached;
    private static Sprite abilityTagOffCached;

    /// <summary>
    /// Holds the description margin as it was read before the title-bar height is applied; only its
    /// x, z and w parts are reused.
    /// </summary>
    private Vector4 descriptionTextMargin = Vector4.zero;

    /// <summary>
    /// Uses the MatchManager's cached lowercase substitution language when an instance exists, and
    /// otherwise asks localization for the "cards" substitution language. For example, a language
    /// ID "en" gives the bundle "propertybadge_en".
    /// </summary>
    private static string BundleName => GetPropertyBadgeBundleNameForLoc(MonoSingleton<MatchManager>.instance? MonoSingleton<MatchManager>.instance.CachedSubstitutionLangID_LowerCase
            : LANNOLIX.Localization.LocalizationManager.Instance.GetSubstitutionLanguage("cards"));
    private static string GetPropertyBadgeBundleNameForLoc(string locID)
    {
        return "propertybadge_" + locID;
    }
    /// <summary>
    /// This prefix gets "On" or "Off" appended, giving asset names such as "atkOV_AbilityTag_On".
    /// </summary>
    private static string AssetName => "atkOV_AbilityTag_";


    /// <summary>
    /// Setup does nothing beyond base.Setup unless setupData is an AbilityOptionSetupData.
    /// </summary>
    public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

        if (setupData is AbilityOptionSetupData abilitySetupData)
        {
            // When GameAction is null, such as for a passive-only entry, the cardAction set by the
            // base is left unchanged.
            if (abilitySetupData.GameAction != null)
            {
                cardAction = abilitySetupData.GameAction;
            }

            if (headerBG)
            {
                headerBG.color = abilitySetupData.VisualData.attackBarColor;
            }

            // The name is chosen in this order: a CardAction's override loc ID first, then the
            // card's own name if the data row has no name, then the row's rich-text name.
            string actionName = "";
            if (abilitySetupData.GameAction is CardAction nameCardAction && !String.IsNullOrEmpty(nameCardAction.overrideNameLocID))
            {
                actionName = RichTextReplacementHelper.GetRichTextAttackName(LANNOLIX.Localization.LocalizationManager.Instance.GetString(nameCardAction.overrideNameLocID));
            }
            else if (String.IsNullOrEmpty(abilitySetupData.ActionInfo.Name))
            {
                actionName = card.cardDataRow.LocalizedRichTextCardName;
            }
            else
            {
                actionName = abilitySetupData.ActionInfo.RichTextName;
            }

            // The description is chosen in this order: the CardAction override, then the passive
            // override, then the row text, with null or empty becoming "".
            string actionDescriptionText = "";
            if (abilitySetupData.GameAction is CardAction setupCardAction && !String.IsNullOrEmpty(setupCardAction.overrideBodyLocID))
            {
                actionDescriptionText = RichTextReplacementHelper.GetRichTextAttackDescription(LANNOLIX.Localization.LocalizationManager.Instance.GetString(setupCardAction.overrideBodyLocID));
            }
            else if (abilitySetupData.PassiveAction != null && !string.IsNullOrEmpty(abilitySetupData.PassiveAction.overrideBodyLocID))
            {
                actionDescriptionText = RichTextReplacementHelper.GetRichTextAttackDescription(LANNOLIX.Localization.LocalizationManager.Instance.GetString(abilitySetupData.PassiveAction.overrideBodyLocID));
            }
            else
            {
                actionDescriptionText = String.IsNullOrEmpty(abilitySetupData.ActionInfo.RichTextText) ?
                    "" :
                    abilitySetupData.ActionInfo.RichTextText;
            }
            actionDescriptionTxt.SetTextDirect(actionDescriptionText);

            // Trainer cards and PowerOfUnknownFavor actions hide the icon by making it clear and
            // drop the name's anchor min Y to 0. All other abilities show the icon, with anchor
            // min Y at 0.5.
            if (!card.cardInfo.isTrainer &&
                !(abilitySetupData.GameAction?.actionType == ActionType.PowerOfUnknownFavor))
            {
                abilityNameRT.SetAnchorMinY(0.5f);
                abilityIcon.color = Color.white;
            }
            else
            {
                abilityNameRT.SetAnchorMinY(0f);
                abilityIcon.color = Color.clear;
            }

            // Clears any offset so the name sits exactly on its new anchors.
            abilityNameRT.anchoredPosition = Vector2.zero;
            UpdateAbilityTagSprite(abilitySetupData);

            // The usable branch enables only the text energy effect and leaves the no-text effect
            // as it was; the unusable branch turns both off.
            if (abilitySetupData.CanUse)
            {
                energyFilledFX_Text.gameObject.SetActive(true);

                vPowerBar_Center.sprite = vPowerSprite_Center_Enabled;
                vPowerBar_Left.sprite = vPowerSprite_End_Enabled;
                vPowerBar_Right.sprite = vPowerSprite_End_Enabled;
            }
            else
            {
                energyFilledFX_Text.gameObject.SetActive(false);
                energyFilledFX_NoText.gameObject.SetActive(false);

                vPowerBar_Center.sprite = vPowerSprite_Center_Disabled;
                vPowerBar_Left.sprite = vPowerSprite_End_Disabled;
                vPowerBar_Right.sprite = vPowerSprite_End_Disabled;
            }

            // For a VSTAR power, the top margin becomes the bar height plus padding, so the text
            // starts below the bar. For example, a height of 60 and padding of 10 gives a top
            // margin of 70. Running Setup again replaces this value instead of adding to it.
            if (abilitySetupData.GameAction != null && abilitySetupData.GameAction.actionProperties.Contains(ActionProperties.VSTAR_POWER))
            {
                titleBarRect.SetSizeDeltaY(titleBarHeight_V);
                descriptionTextMargin = actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin;
                actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin = new Vector4(descriptionTextMargin.x, titleBarHeight_V + descriptionTextYPadding, descriptionTextMargin.z, descriptionTextMargin.w);
                layoutElement.minHeight = titleBarHeight_V;
                optionInfo.SetAnchoredPosY(optionInfoRT_V.anchoredPosition.y);
                optionInfo.SetSizeDeltaY(optionInfoRT_V.sizeDelta.y);

                vPowerBar.alpha = 1f;

                // Only VSTAR powers pass the real usable flag to the name text; the default branch
                // always passes false.
                SetActionNameText(actionName, abilitySetupData.CanUse);
            }
            else
            {
                titleBarRect.SetSizeDeltaY(titleBarHeight_D);
                descriptionTextMargin = actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin;
                actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin = new Vector4(descriptionTextMargin.x, titleBarHeight_D + descriptionTextYPadding, descriptionTextMargin.z, descriptionTextMargin.w);
                layoutElement.minHeight = titleBarHeight_D;
                optionInfo.SetAnchoredPosY(optionInfoRT_D.anchoredPosition.y);
                optionInfo.SetSizeDeltaY(optionInfoRT_D.sizeDelta.y);

                vPowerBar.alpha = 0f;

                SetActionNameText(actionName, false);
            }


            // Forces the layout to rebuild now, so the new sizes and margins apply before the next
            // layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }

    /// <summary>
    /// Used by the tutorial indicator. Only the Ability element moves the arrow, and it points it
    /// at the action name text; other elements are ignored.
    /// </summary>
    public void PointArrowAtElement(FTUEAttackOverlayIndicator.CardElement element)
    {
        if (element == FTUEAttackOverlayIndicator.CardElement.Ability)
        {
            elementToPointAt = actionNameTxt.transform;
            PointArrowAtElement();
        }
    }

    private void UpdateAbilityTagSprite(AbilityOptionSetupData abilitySetupData)
    {
        // The tag shows "on" when the ability is usable, or when the entry is a passive with no
        // active action.
        if(ShouldColorizeAbilityTag(abilitySetupData.CanUse,abilitySetupData.GameAction,abilitySetupData.PassiveAction))
        {
            SetAbilityTagOnSprite(abilitySetupData.VisualData.abilityTagSprite);
            return;
        }



        
        SetAbilityTagOffSprite(abilitySetupData.VisualData.abilityTagSprite);
    }


    private bool ShouldColorizeAbilityTag(bool isUsable, MatchAction activeAbility, PassiveAction passiveAbility)
    {
        return
            isUsable
            || (passiveAbility!=null && activeAbility==null);
    }

    /// <summary>
    /// Uses the cached sprite right away if there is one. Otherwise it starts a load that caches
    /// the result and assigns it. Rows set up before the first load finishes each start their own
    /// load.
    /// </summary>
    private void SetAbilityTagOnSprite(Sprite fallbackOnSprite)
    {
        if (abilityTagOnCached)
        {
            abilityIcon.sprite = abilityTagOnCached;
            return;
        }

        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadAndSetAbilityTagSprite(AssetName + "On",
            s =>
            {
                abilityTagOnCached = s;
            }
            , fallbackOnSprite));
    }

    private void SetAbilityTagOffSprite(Sprite fallbackOffSprite)
    {
        if (abilityTagOffCached)
        {
            abilityIcon.sprite = abilityTagOffCached;
            return;
        }

        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(LoadAndSetAbilityTagSprite(AssetName + "Off",
            s =>
            {
                abilityTagOffCached = s;
            },
            fallbackOffSprite
            
            ));
    }

    /// <summary>
    /// Loads the named sprite from BundleName. If the asset is missing, it logs an error and keeps
    /// the fallback passed in. onFinish receives whichever sprite results, so a fallback sprite is
    /// cached too, and later rows reuse it without trying again.
    /// </summary>
    private IEnumerator LoadAndSetAbilityTagSprite(string appendedAssetName, Action<Sprite> onFinish, Sprite abilitySprite)
    {
        AssetBundleManager.AssetRequest<Sprite> spriteRequest = new AssetBundleManager.AssetRequest<Sprite>
        {
            bundleName = BundleName,
            assetName = appendedAssetName
        };

        yield return AssetBundleManager.instance.LoadAssetFromAssetBundleAsync(spriteRequest);
        if (spriteRequest.asset != null)
        {
            abilitySprite = spriteRequest.asset;
        }
        else
        {
            Debug.LogError($"Missing loc asset <{appendedAssetName}> from assetbundle <{BundleName}>");
        }

        onFinish(abilitySprite);

        abilityIcon.sprite = abilitySprite;
    }
}
