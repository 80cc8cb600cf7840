/*
 * Shows a retreat cost through an energy cost display, with the whole cost given as colorless
 * energy alongside the attached energy.
 */
using System.Collections.Generic;
using UnityEngine;

public class RetreatModalOption : ModalDrawerOption
{
    public class RetreatModalSetupData : ModalOptionSetupData
    {
        public int RetreatCost;
        public string AttachedEnergy;

        public RetreatModalSetupData(int retreatCost_colorless, string attachedEnergy)
        {
            RetreatCost = retreatCost_colorless;
            AttachedEnergy = attachedEnergy;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.RetreatButton;
        }
    }

    [SerializeField] private EnergyCostDisplay costDisplay;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        // The direct cast throws InvalidCastException for any other setup type, so this prefab
        // must only receive RetreatModalSetupData.
        var retreatSetup = (RetreatModalSetupData)setupData;

        // The display takes a list of type and amount pairs; a cost of 2 becomes a single entry of
        // COLORLESS with 2.
        var costColorlessDictionary = new List<KeyValuePair<EnergyType, int>>() { new KeyValuePair<EnergyType, int>(EnergyType.COLORLESS, retreatSetup.RetreatCost) };

        costDisplay.Setup(costColorlessDictionary, retreatSetup.AttachedEnergy, false, false, Color.black, false);
    }
}
