/*
 * Sets up a card selection entry made of a source listing options and a destination receiving
 * picks, both fed from the same EntitySelection. Setup derives the valid options from the
 * selection groups. It compares them with all options to decide whether the filter toggle row
 * appears and whether anything can be selected. When nothing is valid, or the selection asks for
 * it, the source shows everything and the "all" toggle starts on. Refresh, cleanup and drag recall
 * are forwarded to the source, and cleanup also reaches the destination.
 */
using System.Linq;
using MatchLogic;
using UnityEngine;



public class CardSelectionModalOption : BaseSelectionModalOption
{
    public class CardSelectionSetupData : EntitySelectionOptionSetupData
    {
        public CardSelectionSetupData(CardSelectionOverlay reportingMenu, BaseCardDrag dragController, EntitySelection selection, BaseCardDrag.AllowedDragDirection dragDir) : base(reportingMenu, dragController, selection, dragDir)
        {

        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.CardSelection;
        }
    }

    [SerializeField] CardSelectionSource selectionSource;
    [SerializeField] ImprovedToggle defaultToggle;
    [SerializeField] ImprovedToggle allToggle;
    [SerializeField] GameObject toggleParent;
    [SerializeField]GameObject toggleParentEmpty;
    [SerializeField] private GameObject noValidOptionsText;
    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);
        sourceOwner = selectionSource;
        // Direct cast, so setup data of another type throws InvalidCastException instead of being
        // skipped.
        var cardSelectionSetup = (CardSelectionSetupData)setupData;
        var validOptions = EntitySelectionOverlay.CompileValidOptions(cardSelectionSetup.Selection.selectionGroups);
        var allOptions = cardSelectionSetup.Selection.allOptions;

        // The toggle is useful only when filtering changes the list: 3 valid of 5 shows it, 5 of 5
        // hides it.
        bool showToggle = (validOptions.Count() != allOptions.Count);
        // Valid options alone are not enough; if every group has maxAmount 0, nothing can be
        // picked.
        bool anyValidOptions = validOptions.Any() && cardSelectionSetup.Selection.selectionGroups.Any(x => x.maxAmount > 0);

        if (noValidOptionsText != null)
        {
            noValidOptionsText.SetActive(!anyValidOptions);
        }

        destination.gameObject.SetActive(anyValidOptions);
        toggleParent.SetActive(showToggle && anyValidOptions);
        // Reads the activeSelf value just set, so exactly one of the two toggle parents is active.
        toggleParentEmpty.SetActive(!toggleParent.activeSelf);

        //Setup the source and destination with data
        selectionSource.Setup(cardSelectionSetup.ReportingMenu, cardSelectionSetup.DragController, this, cardSelectionSetup.Selection, allOptions);
        destination.Setup(cardSelectionSetup.ReportingMenu, cardSelectionSetup.DragController, this, cardSelectionSetup.Selection, cardSelectionSetup.destinationAllowedDragDirection);
        // With no valid options, the source falls back to showing all options, and the toggles are
        // set to match that state.
        if (anyValidOptions == false || cardSelectionSetup.Selection.showAllOptionsByDefault)
        {
            selectionSource.ShowAll();
            if (defaultToggle)
            {
                defaultToggle.MyToggle.isOn = false;
            }

            if (allToggle)
            {
                allToggle.MyToggle.isOn = true;
            }
        }
        else
        {
            if (defaultToggle)
            {
                defaultToggle.MyToggle.isOn = true;
            }

            if (allToggle)
            {
                allToggle.MyToggle.isOn = false;
            }
        }
    }

    public override void RefreshSourceValidity()
    {
        selectionSource.Refresh();
    }

    public override void Cleanup()
    {
        selectionSource.Cleanup();
        destination.Cleanup();
    }

    public override void RecallDrag()
    {
        // The source recalls its drag before the base class recall runs.
        selectionSource.RecallDrag();

        base.RecallDrag();
    }

    public override ISortedSourceCardProvider GetSortedCardProvider()
    {
        return selectionSource;
    }
}
