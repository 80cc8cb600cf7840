/*
 * A split panel whose two columns hold card description entries under the status effect window
 * entry type; its setup data sets USetup to the same type as TSetup, which the base Setup
 * requires.
 */
using System.Collections.Generic;

public class StatusEffectScreenModalOption : SplitPanelModalOption<CardDescriptionModalOption, CardDescriptionModalOption.CardDescriptionSetupData>
{
    public class StatusEffectScreenSetupData : SplitPanelSetupData<CardDescriptionModalOption.CardDescriptionSetupData>
    {
        public StatusEffectScreenSetupData(List<CardDescriptionModalOption.CardDescriptionSetupData> blueColumnSetupList, List<CardDescriptionModalOption.CardDescriptionSetupData> redColumnSetupList) : base(blueColumnSetupList, redColumnSetupList)
        {
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.StatusEffectWindow;
        }
    }
}
