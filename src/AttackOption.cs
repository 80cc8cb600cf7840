/*
 * Fills one attack entry of a modal drawer with its energy cost, name, description, damage value
 * and the enabled or disabled look of its power bar. Setup takes the data carried by the nested
 * setup class and prefers the action's localized override texts over the card's own row data. It
 * calls SetAttackDamageValue before the layout branch, because that helper sets the name margins
 * and power bar width that the final layout rebuild measures. SetAttackDamageValue turns the
 * card's recorded action outcomes into a shown damage value, a text colour and a buff or debuff
 * marker, and falls back to the raw damage string when there are no outcomes. PointArrowAtElement
 * aims the FTUEAttackOverlayIndicator arrow at the damage, name or energy part of the entry.
 */
using System.Linq;
using System.Text.RegularExpressions;
using MatchLogic;
using RainierCompendium;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;
using CardDatabase.DataAccess;

public class AttackOption : CardActionOption
{
    /// <summary>
    /// The power bar copies this rect's width and x position when the attack has a damage string;
    /// without one it copies optionInfoRT_D instead.
    /// </summary>
    [SerializeField] RectTransform vPowerBarDmgLayoutRect;

    [HeaderAttribute("Attack Items")]
    [SerializeField] LocText damageAmountDisplay;
    [SerializeField] EnergyCostDisplay energyCostDisplay;
    [SerializeField] Image damageAmountBG;
    [SerializeField] RectTransform actionNameRT;
    /// <summary>
    /// Name text margin used when the attack has no damage string.
    /// </summary>
    [SerializeField] Vector4 actionNameDefaultMargin = Vector4.zero;
    /// <summary>
    /// Name text margin used when a damage value is shown next to the name.
    /// </summary>
    [SerializeField] Vector4 actionNameAdjMargin = Vector4.zero;
    /// <summary>
    /// Holds the description margin read just before each resize, so the x, z and w sides are kept
    /// and only the top is replaced; because the top is overwritten rather than added to, repeated
    /// Setup calls do not pile up padding.
    /// </summary>
    private Vector4 descriptionTextMargin = Vector4.zero;

    /// <summary>
    /// Carries one attack's row data, its runtime action and whether to show the cost into Setup;
    /// the base constructor is told whether the row has any text, so actionInfo must not be null
    /// here.
    /// </summary>
    public class AttackOptionSetupData : CardActionOptionSetupData
    {
        public CardActionDataRow ActionInfo { get; private set; }
        public CardAction Action { get; private set; }
        public bool ShowEnergy { get; private set; }
        public AttackOptionSetupData(CardActionDataRow actionInfo, CardAction action, Card3D card, bool canUse, System.Action<Card3D, MatchAction> onClick, AttackEntryAssetRegistry.ActionEntryInfo visualData,
            bool useDirectly, bool showEnergy)
            : base(card, canUse, onClick, visualData, !string.IsNullOrEmpty(actionInfo.Text), useDirectly)
        {
            ActionInfo = actionInfo;
            Action = action;
            ShowEnergy = showEnergy;
        }

        /// <summary>
        /// Makes the drawer build this entry as an attack button.
        /// </summary>
        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.AttackButton;
        }
    }

    /// <summary>
    /// Damage markers; each refresh turns both off and then turns on at most one.
    /// </summary>
    [SerializeField] GameObject buff;
    [SerializeField] GameObject debuff;
    /// <summary>
    /// When an outcome hits both weakness and resistance, weaknessColor wins over resistanceColor.
    /// </summary>
    [SerializeField] Color weaknessColor;
    [SerializeField] Color resistanceColor;

    public override void Setup(ModalElementContainer parentDrawer, ModalDrawerOption.ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        
        // Setup data of any other type leaves the entry only as the base Setup made it.
        AttackOptionSetupData attackSetup = setupData as AttackOptionSetupData;

        if(attackSetup != null)
        {
            cardAction = attackSetup.Action;
            energyCostDisplay.gameObject.SetActive(attackSetup.ShowEnergy);
            // The name rect's bottom anchor moves to mid-height when the cost is shown and to the
            // bottom otherwise; resetting the anchored position makes the rect follow the new
            // anchors.
            actionNameRT.SetAnchorMinY(attackSetup.ShowEnergy ? 0.5f : 0f);
            actionNameRT.anchoredPosition = Vector2.zero;

            // Both overcharge flags feed the cost display and also gate the extra energy FX
            // further down.
            bool shouldShowOverchargeGxAttackEffect = ActionListUtils.ShouldShowOverchargeGxAttackPlus(card, attackSetup.ActionInfo);
            bool isOverchargeGxAttackPowered = ActionListUtils.IsOverchargeGxAttackPowered(card, attackSetup.ActionInfo);
            
            
            /// This is the condition for determining whether or not this action has any effect after use.
            bool hasTextEffect = string.IsNullOrEmpty(attackSetup.ActionInfo.Text);
            
            // Without a runtime action the row's printed cost is used; with one, the card info
            // works out the cost for that action.
            energyCostDisplay.Setup
            (
                attackSetup.Action == null ? 
                    attackSetup.ActionInfo.Cost : 
                    card.cardInfo.GetAttackEnergyCost(attackSetup.Action), 
                card.cardInfo.totalEnergy,
                shouldShowOverchargeGxAttackEffect,
                isOverchargeGxAttackPowered,
                attackSetup.VisualData.attackTextColor
            );

            ///Set the attack name
            string attackName = 
                attackSetup.Action != null && 
                !string.IsNullOrEmpty(attackSetup.Action.overrideNameLocID) ?
                RichTextReplacementHelper.GetRichTextAttackName(LocalizationManager.Instance.GetString(attackSetup.Action.overrideNameLocID)) :
                attackSetup.ActionInfo != null &&
                string.IsNullOrEmpty(attackSetup.ActionInfo.Name) ?
                card.cardDataRow.LocalizedRichTextCardName :
                attackSetup.ActionInfo.RichTextName;

            /// Set the description
            string attackDescription = attackSetup.Action != null && 
                !string.IsNullOrEmpty(attackSetup.Action.overrideBodyLocID) ?
                RichTextReplacementHelper.GetRichTextAttackDescription(LocalizationManager.Instance.GetString(attackSetup.Action.overrideBodyLocID)) :
                    hasTextEffect ?
                string.Empty :
                attackSetup.ActionInfo.RichTextText;

            // Name and description each prefer the action's override localization ID; otherwise
            // the name falls back to the card's own name when the row name is empty, and the
            // description is empty when the row text is null or empty.
            actionDescriptionTxt.SetTextDirect(attackDescription);

            // Must run before the layout branch below, because it sets the name margins and the
            // power bar width and x position.
            SetAttackDamageValue(attackSetup);

            // Set the energy filled FX
            if (attackSetup.CanUse)
            {
                // hasTextEffect is true when the row's Text is null or empty, so the NoText FX
                // shows for attacks without text and the Text FX otherwise; exactly one of the
                // pair is active.
                energyFilledFX_NoText.gameObject.SetActive(hasTextEffect);
                energyFilledFX_Text.gameObject.SetActive(!hasTextEffect);
                
                vPowerBar_Center.sprite = vPowerSprite_Center_Enabled;
                vPowerBar_Left.sprite = vPowerSprite_End_Enabled;
                vPowerBar_Right.sprite = vPowerSprite_End_Enabled;
            }
            else
            {
                // An unusable attack hides both FX and swaps the power bar to its disabled
                // sprites.
                energyFilledFX_NoText.gameObject.SetActive(false);
                energyFilledFX_Text.gameObject.SetActive(false);

                vPowerBar_Center.sprite = vPowerSprite_Center_Disabled;
                vPowerBar_Left.sprite = vPowerSprite_End_Disabled;
                vPowerBar_Right.sprite = vPowerSprite_End_Disabled;
            }

            // Set extra energy filled FX
            if (attackSetup.CanUse && shouldShowOverchargeGxAttackEffect && isOverchargeGxAttackPowered)
            {
                // The extra FX needs all three conditions: the attack is usable, the overcharge
                // effect is shown and the overcharge is powered.
                extraEnergyFilledFX_NoText.gameObject.SetActive(hasTextEffect);
                extraEnergyFilledFX_Text.gameObject.SetActive(!hasTextEffect);
            }
            else
            {
                extraEnergyFilledFX_NoText.gameObject.SetActive(false);
                extraEnergyFilledFX_Text.gameObject.SetActive(false);
            }

            // With OverrideSetSizeDeltaY the entry uses the _V metrics and a visible power bar;
            // otherwise it uses the _D metrics, hides the bar with alpha 0 and draws the name as
            // unusable even when the attack can be used.
            if (attackSetup.Action != null && attackSetup.Action.actionProperties.Contains(ActionProperties.OverrideSetSizeDeltaY))
            {   
                this.titleBarRect.SetSizeDeltaY(this.titleBarHeight_V);

                // The new top margin is the title bar height plus descriptionTextYPadding, so the
                // description starts below the title bar; for example, a height of 60 and padding
                // of 8 give a top margin of 68.
                this.descriptionTextMargin = this.actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin;
                this.actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin = new Vector4(
                    this.descriptionTextMargin.x, this.titleBarHeight_V + this.descriptionTextYPadding,
                    this.descriptionTextMargin.z, this.descriptionTextMargin.w
                );

                base.layoutElement.minHeight = titleBarHeight_V;

                // optionInfo copies the y position and height of the _V template rect.
                base.optionInfo.SetAnchoredPosY(this.optionInfoRT_V.anchoredPosition.y);
                base.optionInfo.SetSizeDeltaY(this.optionInfoRT_V.sizeDelta.y);

                vPowerBar.alpha = 1f;

                SetActionNameText(attackName, attackSetup.CanUse);
            }
            else
            {
                this.titleBarRect.SetSizeDeltaY(this.titleBarHeight_D);

                this.descriptionTextMargin = this.actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin;
                this.actionDescriptionTxt.GetComponent<TMPro.TextMeshProUGUI>().margin = new Vector4(
                    this.descriptionTextMargin.x, this.titleBarHeight_D + this.descriptionTextYPadding,
                    this.descriptionTextMargin.z, this.descriptionTextMargin.w
                );

                base.layoutElement.minHeight = titleBarHeight_D;

                base.optionInfo.SetAnchoredPosY(this.optionInfoRT_D.anchoredPosition.y);
                base.optionInfo.SetSizeDeltaY(this.optionInfoRT_D.sizeDelta.y);

                vPowerBar.alpha = 0f;

                SetActionNameText(attackName, false);
            }

            // Recomputes the description's layout inputs so that the forced rebuild measures the
            // newly set text.
            if (this.actionDescriptionTxt.HasLayoutElement())
            {
                var element = this.actionDescriptionTxt.GetLayoutElement();
                element.CalculateLayoutInputVertical();
                element.CalculateLayoutInputHorizontal();
            }

            // First build all text elements as completly as posible
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
        }
    }

    /// <summary>
    /// Chooses what the damage field shows: the printed string, a range or single value from
    /// finished outcomes, or a recomputed formula value for flip-until outcomes, then sets its
    /// colour, marker, background and the name and power bar layout.
    /// </summary>
    private void SetAttackDamageValue(AttackOptionSetupData attackSetup)
    {
        // Both markers are cleared first so a reused entry does not keep a marker from an earlier
        // attack.
        buff.SetActive(false);
        debuff.SetActive(false);

        if(!string.IsNullOrEmpty(attackSetup.ActionInfo.Damage))
        {
            // The first run of digits is the printed base damage, e.g. "30+" gives 30; a non-empty
            // Damage string with no digit makes int.Parse throw.
            int originalDamage = int.Parse(Regex.Match(attackSetup.ActionInfo.Damage, @"\d+").Value);

            bool showOriginalDamage = true;
            // Becomes the lowest pre-weakness/resistance value over finished outcomes and stays
            // int.MaxValue when there are none.
            int damageBeforeWR = int.MaxValue;
            int minDamageAmount = int.MaxValue;
            // Starts at int.MinValue so the first finished outcome always wins Mathf.Max, and the
            // shown maximum comes only from finished outcomes.
            int maxDamageAmount = int.MinValue;
            // The formula kind comes from the symbol in the printed string; both the
            // multiplication sign and the letter x count as multiplication.
            bool damageFormulaMultiplication = attackSetup.ActionInfo.Damage.Contains("×") || attackSetup.ActionInfo.Damage.Contains("x");
            bool damageFormulaPlus = attackSetup.ActionInfo.Damage.Contains("+");
            bool damageFormulaMinus = attackSetup.ActionInfo.Damage.Contains("-");
            // Joins every digit in the string, so "30+" becomes "30"; if TryParse fails, for
            // example on overflow, damageValue stays 0.
            string digitOnlyString = 
                new string(
                    attackSetup.ActionInfo.Damage
                        .Where(c => char.IsDigit(c))
                            .ToArray());
            int damageValue = 0;
            int.TryParse(digitOnlyString, out damageValue);
            
            bool hasFlipSuccess = false;
            bool hasWeakness = false;
            int timeWeaknessMultiplier = 1;
            bool hasResistance = false;
            int resistanceAmount = 0;
            bool hasReduction = false;
            int reductionAmount = 0;
            bool hasBonus = false;
            int bonusAmount = 0;
            bool hasBlock = false;
            
            // Outcomes are looked up by actionSourceID; with no runtime action or no entry,
            // showOriginalDamage stays true.
            if(attackSetup.Action != null && card.cardInfo.actionOutcomes.ContainsKey(attackSetup.Action.actionSourceID))
            {
                foreach (var outcome in card.cardInfo.actionOutcomes[attackSetup.Action.actionSourceID])
                {
                    // Only finished outcomes set min, max and damageBeforeWR and clear
                    // showOriginalDamage; the flags below are read from every outcome, and each
                    // amount keeps the value of the last outcome that set its flag.
                    if (outcome.finished)
                    {
                        minDamageAmount = Mathf.Min(minDamageAmount, outcome.finalDamage.value);
                        damageBeforeWR = Mathf.Min(damageBeforeWR, outcome.finalDamage.preWRValue);
                        maxDamageAmount = Mathf.Max(maxDamageAmount, outcome.finalDamage.value);
                        showOriginalDamage = false;
                    }
                    
                    if (outcome.flipUntil)
                    {
                        hasFlipSuccess = true;
                    }

                    if (outcome.finalDamage.hitWeakness)
                    {
                        hasWeakness = true;
                        timeWeaknessMultiplier = outcome.finalDamage.weaknessAmount;
                    }
                    
                    if (outcome.finalDamage.hitResistance)
                    {
                        hasResistance = true;
                        resistanceAmount = outcome.finalDamage.resistanceAmount;
                    }
                    
                    if (outcome.finalDamage.hasReduction)
                    {
                        hasReduction = true;
                        reductionAmount = outcome.finalDamage.reducedAmount;
                    }
                    
                    if (outcome.finalDamage.hasBonus)
                    {
                        hasBonus = true;
                        bonusAmount = outcome.finalDamage.boostedAmount;
                    }
                    
                    if (outcome.finalDamage.hasBlock)
                    {
                        hasBlock = true;
                    }
                }
            }


            // When the "disableActionOutcome" preference is 1, the printed string is shown and no
            // colour or marker is set.
            bool useDirectly = PlayerPrefs.GetInt(
                    "disableActionOutcome", 0) == 1;
            
            if (showOriginalDamage || useDirectly)
            {
                damageAmountDisplay.SetTextDirect(attackSetup.ActionInfo.Damage);
            }
            else if (hasFlipSuccess)
            {
                // A flip-until outcome shows a recomputed value plus the formula symbol, and a
                // block forces "0".
                if (hasBlock)
                {
                    damageAmountDisplay.SetTextDirect("0");
                }
                else if (damageFormulaMultiplication)
                {
                    damageAmountDisplay.SetTextDirect($"{damageValue * timeWeaknessMultiplier}×");
                }
                else if (damageFormulaPlus)
                {
                    // Example: "30+" with bonus 10, weakness multiplier 2, reduction 0 and
                    // resistance 20 gives (30 + 10) × 2 − 0 − 20 = 60, shown as "60+".
                    damageAmountDisplay.SetTextDirect($"{(damageValue + bonusAmount) * timeWeaknessMultiplier - reductionAmount - resistanceAmount}+");
                }
                else if (damageFormulaMinus)
                {
                    damageAmountDisplay.SetTextDirect($"{(damageValue + bonusAmount) * timeWeaknessMultiplier - reductionAmount - resistanceAmount}-");
                }
            }
            else
            {
                // Differing finished outcomes show a range, e.g. 20 and 40 give "20-40"; a single
                // outcome shows one number.
                if (minDamageAmount != maxDamageAmount)
                {
                    damageAmountDisplay.SetTextDirect($"{minDamageAmount}-{maxDamageAmount}");
                }
                else
                {
                    damageAmountDisplay.SetTextDirect(minDamageAmount.ToString());
                }
            }

            if (!showOriginalDamage && !useDirectly)
            {
                // Weakness takes priority over resistance; with neither, the text is black.
                if (hasWeakness)
                {
                    damageAmountDisplay.GetGraphic().color = weaknessColor;
                }
                else if (hasResistance)
                {
                    damageAmountDisplay.GetGraphic().color = resistanceColor;
                }
                else
                {
                    damageAmountDisplay.GetGraphic().color = Color.black;
                }

                // Debuff is checked first, so only one marker shows; for non-multiplication
                // formulas a lower pre-weakness/resistance value also counts, e.g. printed 30 and
                // damageBeforeWR 40 with no reduction gives a buff.
                if ((damageFormulaMultiplication && hasReduction) || (!damageFormulaMultiplication && (damageBeforeWR < originalDamage || hasReduction)))
                {
                    debuff.SetActive(true);
                }
                else if ((damageFormulaMultiplication && hasBonus) || (!damageFormulaMultiplication && (damageBeforeWR > originalDamage || hasBonus)))
                {
                    buff.SetActive(true);
                }
            }


            // A shown damage value makes the background opaque, switches the name to the adjusted
            // margin and fits the power bar to vPowerBarDmgLayoutRect.
            damageAmountBG.SetAlpha(1.0f);

            actionNameTxt.GetComponent<TMPro.TextMeshProUGUI>().margin = this.actionNameAdjMargin;
            actionNameTxt_Outlined.GetComponent<TMPro.TextMeshProUGUI>().margin = this.actionNameAdjMargin;

            vPowerBar.GetComponent<RectTransform>().SetSizeDeltaX(vPowerBarDmgLayoutRect.sizeDelta.x);
            vPowerBar.GetComponent<RectTransform>().SetAnchoredPosX(vPowerBarDmgLayoutRect.anchoredPosition.x);
        }
        else
        {
            // With an empty or null Damage string the background is transparent, the name keeps
            // its default margin and the power bar copies optionInfoRT_D.
            damageAmountDisplay.SetTextDirect(attackSetup.ActionInfo.Damage);
            damageAmountBG.SetAlpha(0f);

            actionNameTxt.GetComponent<TMPro.TextMeshProUGUI>().margin = this.actionNameDefaultMargin;
            actionNameTxt_Outlined.GetComponent<TMPro.TextMeshProUGUI>().margin = this.actionNameDefaultMargin;

            vPowerBar.GetComponent<RectTransform>().SetSizeDeltaX(optionInfoRT_D.sizeDelta.x);
            vPowerBar.GetComponent<RectTransform>().SetAnchoredPosX(optionInfoRT_D.anchoredPosition.x);
        }
    }

    /// <summary>
    /// Selects which part of this entry the arrow points at and then lets the parameterless
    /// overload place it.
    /// </summary>
    public void PointArrowAtElement(FTUEAttackOverlayIndicator.CardElement element)
    {
        switch (element)
        {
            case FTUEAttackOverlayIndicator.CardElement.AttackDamage:
                elementToPointAt = this.damageAmountDisplay.transform;
                break;
            case FTUEAttackOverlayIndicator.CardElement.AttackName:
                elementToPointAt = this.actionNameTxt.transform;
                break;
            case FTUEAttackOverlayIndicator.CardElement.AttackEnergy:
                elementToPointAt = this.energyCostDisplay.transform;
                break;
        }
        // Enum values outside the three cases leave elementToPointAt as it was before the call.
        PointArrowAtElement();
    }
}
