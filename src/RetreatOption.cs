/*
 * Retreat button in the card action drawer. After the base setup stores the card and sets
 * interactability, Setup colors the header and shadow by whether retreat is usable. It then shows
 * either the full or the short cost display, depending on the retreat cost, and fills the chosen
 * display with that cost. PointArrowAtElement aims the arrow at whichever cost display is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using _Rainier.Scripts.Decorators;

public class RetreatOption : CardActionOption
{
    [Header("Designer Variables")]
    [SerializeField]
    private int maxRetreatIconsDisplay = 4;

    [RequiredDecorator("The display component used to display retreat energy equal or less than MaxRetreatIconsDisplay energy.")]
    [SerializeField]
    private EnergyCostDisplay retreatCostDisplay;
    [RequiredDecorator("The display component used to display retreat energy above MaxRetreatIconsDisplay energy.")]
    [SerializeField]
    private ShortRetreatCostDisplay shortRetreatCostDisplay;

    [SerializeField]
    private DynamicButtonAnimStates customBtnSetup;
    [SerializeField]
    private Image shadow;

    public override void Setup(ModalElementContainer parentContainer, ModalOptionSetupData setupData)
    {
        // Base setup must run first, because it stores card, which the cost display below reads,
        // and it sets interactability from CanUse.
        base.Setup(parentContainer, setupData);

        if(setupData is RetreatOptionSetupData retreatOption)
        {
            if (headerBG != null)
            {
                headerBG.sprite = retreatOption.VisualData.attackBarImage;
                headerBG.color = Color.white;
                customBtnSetup.OverrideCurrentButtonSprite(headerBG.sprite);
            }

            if(shadow != null)
            {
                // The shadow shows the bar color only when retreat is usable and is cleared
                // otherwise; the button animation is given the same color.
                shadow.color = retreatOption.CanUse ? retreatOption.VisualData.attackBarColor : Color.clear;
                customBtnSetup.OverrideShadowCol(retreatOption.CanUse ? retreatOption.VisualData.attackBarColor : Color.clear);
            }

            // Costs above maxRetreatIconsDisplay use the short display: with the default of 4, a
            // cost of 5 uses shortRetreatCostDisplay and a cost of 4 uses retreatCostDisplay, and
            // the other display is deactivated.
            var retreatCostDisplayForSetup = card.cardInfo.retreatCost > maxRetreatIconsDisplay ? ConfigureAndShowShortRetreatCostDisplay() : ConfigureAndShowNormalRetreatCostDisplay();

            // The cost is shown as a single Colorless entry sized to the card's retreat cost,
            // alongside the card's total energy.
            retreatCostDisplayForSetup.Setup(new List<KeyValuePair<EnergyType, int>> { new KeyValuePair<EnergyType, int>(EnergyType.Colorless, card.cardInfo.retreatCost) },
                card.cardInfo.totalEnergy, 
                false,
                false,
                retreatOption.VisualData.attackTextColor, 
                false);
            // The energy fill effect appears only when retreat is usable; this reference is
            // required.
            energyFilledFX_NoText.gameObject.SetActive(retreatOption.CanUse);

            //Need this so the bar scales to match the size of the text
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }

    private IEnergyCostDisplay ConfigureAndShowShortRetreatCostDisplay()
    {
        retreatCostDisplay.gameObject.SetActive(false);

        shortRetreatCostDisplay.gameObject.SetActive(true);
        return shortRetreatCostDisplay;
    }

    private IEnergyCostDisplay ConfigureAndShowNormalRetreatCostDisplay()
    {
        shortRetreatCostDisplay.gameObject.SetActive(false);

        retreatCostDisplay.gameObject.SetActive(true);
        return retreatCostDisplay;
    }


    public class RetreatOptionSetupData : CardActionOptionSetupData
    {
        /// <summary>
        /// Retreat options never carry description text.
        /// </summary>
        public RetreatOptionSetupData(Card3D card, bool canUse, Action<Card3D, MatchLogic.MatchAction> onClick, AttackEntryAssetRegistry.ActionEntryInfo visualData, bool directlyUse) :
                        base(card, canUse, onClick, visualData, false, directlyUse)
        {
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.RetreatButton;
        }
    }

    public void PointArrowAtElement(FTUEAttackOverlayIndicator.CardElement element)
    {
        // Points at whichever cost display Setup left active; for any other element,
        // elementToPointAt keeps its previous value.
        if(element == FTUEAttackOverlayIndicator.CardElement.RetreatCost)
        {
            if(retreatCostDisplay.gameObject.activeSelf)
            {
                elementToPointAt = retreatCostDisplay.transform;
            }
            else if(shortRetreatCostDisplay.gameObject.activeSelf)
            {
                elementToPointAt = shortRetreatCostDisplay.transform;
            }
        }
        PointArrowAtElement();
    }
}
