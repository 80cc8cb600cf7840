/*
 * Shows a compact retreat cost as attached-over-required text with a single icon that switches
 * between an empty and a filled image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LANNOLIX.Localization;
using _Rainier.Scripts.Decorators;
/// <summary>
/// Display a simplified version for the retreat cost display 
/// </summary>
public class ShortRetreatCostDisplay : MonoBehaviour, IEnergyCostDisplay {

    [RequiredDecorator("Icon shown when less than half of the retreat energy is attached.")]
    [SerializeField]
    private Image emptyEnergy;
    [RequiredDecorator("Icon shown when half or more of the retreat energy is attached.")]
    [SerializeField]
    private Image filledEnergy;
    [RequiredDecorator("Text used to display how much energy is attached and how much is required to retreat.")]
    [SerializeField]
    private LocText locText;

    public void Setup(List<KeyValuePair<EnergyType, int>> energyCost,
        string attachedEnergy, bool showOverchargePlus, bool isOverchargePowered, Color iconColor, bool alwaysFill = false)
    {
        // Only COLORLESS entries count toward the required total; for example, COLORLESS entries
        // of 1 and 2 give 3, and other energy types add nothing.
        int energyNeeded = 0;
        foreach (var kvp in energyCost) {
            if (kvp.Key == EnergyType.COLORLESS) {
                energyNeeded += kvp.Value;
            }
        }

        int currEnergyAttached = EnergyFulfillmentHelper.GetAttachedEnergyList(attachedEnergy).Count;
        // The filled icon appears as soon as any energy is attached, and the empty icon only when
        // none is.
        bool hasVisibleEnergyAttached = currEnergyAttached > 0;

        emptyEnergy.gameObject.SetActive(!hasVisibleEnergyAttached);
        filledEnergy.gameObject.SetActive(hasVisibleEnergyAttached);

        // Produces text such as 1/<b>3</b>, with the required count shown in bold through rich
        // text.
        locText.SetTextDirect(string.Format("{0}/<b>{1}</b>", currEnergyAttached, energyNeeded));
    }
}
