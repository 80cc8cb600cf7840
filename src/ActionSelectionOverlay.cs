/*
 * Turns an action selection into clickable attack-style option entries and reports which one the
 * player picked. GetActionOptionSetupList builds one setup entry per usable option, each wired to
 * a pooled command that calls SelectOption with that option's position. SelectOption records the
 * index and submits; the base class then calls PopulatePlayerSelectionResponse, which writes the
 * index into the stored ActionSelection before the selection is sent. StoreCastedSelection must
 * run first so actionSelection is set. CleanUp recycles the commands created for the current
 * option list.
 */
using System.Collections.Generic;
using MatchLogic;
using RainierClientSDK;
using LANNOLIX.Commands;
using UnityEngine;


/// <summary>
/// This overlay requires the view to have some ModalDrawerOptions (these can be hidden
/// but should be predefined in the inspector). These options will have their data and
/// commands setup to represent each MatchAction that is being presented to the user.
/// </summary>
public class ActionSelectionOverlay : PlayerSelectionOverlay
{
	[Header("ActionSelect External Refs")]
	[_Rainier.Scripts.Decorators.RequiredDecorator("Need color registry to set up action colors")]
	[SerializeField] AttackEntryAssetRegistry actionColorRegistry;

    /// <summary>
    /// Commands handed out by GetActionOptionSetupList; they stay here until CleanUp recycles them
    /// and empties the list.
    /// </summary>
    public List<ICommand> storedCallbacks { get; private set; } = new List<ICommand>();
    /// <summary>
    /// Starts at -1 and is only changed by SelectOption, so -1 is what gets written if a submit
    /// happens without a choice.
    /// </summary>
    private int selectedOptionIndex = -1;
    private ActionSelection actionSelection;

    public override bool ShowBackButton { get { return false; } }


    [SerializeField]
    private bool temp_showEnergyCost = true;

    protected override void StoreCastedSelection(PlayerSelection playerSelection)
    {
        base.StoreCastedSelection(playerSelection);
        // Uses "as", so a selection that is not an ActionSelection leaves this field null rather
        // than throwing.
        actionSelection = playerSelection.variableSelection as ActionSelection;
    }

    public void SelectOption(int optionIndex)
    {
        // Must be set before submitting, because the submit path reads it back through
        // PopulatePlayerSelectionResponse.
        selectedOptionIndex = optionIndex;
        SubmitSelectionAndClose();
    }

    protected override void PopulatePlayerSelectionResponse()
    {
        base.PopulatePlayerSelectionResponse();
        // The index is the option's position in actionSelection.options, counting options that
        // produced no UI entry.
        actionSelection.selectedIndex = selectedOptionIndex;
    }

    protected override void CleanUp()
    {
        base.CleanUp();
        //cleanup commands
        foreach (var command in storedCallbacks)
        {
            // Runs after base.CleanUp; the list is emptied so the next option build starts with no
            // leftover commands.
            command.Recycle();
        }
        storedCallbacks.Clear();
    }

    public List<ModalDrawerOption.ModalOptionSetupData> GetActionOptionSetupList()
    {
        var setupDataList = new List<ModalDrawerOption.ModalOptionSetupData>();
        
        // Display these as attacks
        var sourceCard = MonoSingleton<MatchManager>.instance.GetCard(playerSelection.originCardEntityID);

        // Starts at -1 and is incremented at the top of every pass, even for skipped options, so
        // it stays equal to the option's position. With options [A, B, C] where B has no database
        // entry, the entries get indices 0 and 2.
        int actionIndex = -1;
        var currentMatchInfo = NetworkMatchController.currentMatchInfo;
        foreach (var option in actionSelection.options)
        {
            actionIndex++;
            bool isRetreatAction = true;
            // int.Parse throws a FormatException if the source ID is not numeric.
            int actionId = int.Parse(option.actionSourceID);
            var dbAction = ManagerSingleton<CardDatabaseManager>.instance.TryGetActionFromDatabase(actionId);
            var optionParent = MonoSingleton<MatchManager>.instance.GetCard(option.parentEntityID);
            var matchTurnAction = currentMatchInfo.GetAction(option.actionGUID);

            // Options lacking a database entry or a matching turn action in the current match info
            // get no entry.
            if (null != dbAction && null != matchTurnAction)
            {
                // Only turn actions that are CardAction instances become entries; other action
                // types are skipped.
                if (matchTurnAction is MatchLogic.CardAction cardAction)
                {
                    // The overlay is passed in as the command argument, and the index is captured
                    // by value for this option.
                    var clickCommand = Command.Obtain<ActionSelectionOverlay, int>(this, actionIndex, (overlay, selectedOption) =>
                    {
                        overlay.SelectOption(selectedOption);
                    });
                    // Kept here so CleanUp can recycle it.
                    storedCallbacks.Add(clickCommand);

                    // The display mode decides whether the energy shown belongs to the card that
                    // started the selection or to the option's parent card.
                    Card3D cardToUseForOption = GetCardForOption(sourceCard, optionParent, actionSelection.energyFillDisplayMode);
                    setupDataList.Add(new AttackOption.AttackOptionSetupData(
                        actionInfo: dbAction,
                        action: cardAction,
                        card: cardToUseForOption,
                        canUse: true,
                        onClick: (s, m) =>
                        {
                            // The click runs the stored command, which ends in SelectOption with
                            // this option's index.
                            clickCommand.Execute();
                        },
                        visualData: actionColorRegistry.GetAssetForAttackEntry(cardAction, isRetreatAction, cardToUseForOption.cardInfo.cardTyping, !string.IsNullOrEmpty(dbAction.Text)), //Order matter
                        useDirectly: false,
                        showEnergy: ShouldShowEnergy(actionSelection.energyFillDisplayMode)
                    ));
                }
            }
        }
        return setupDataList;
    }

    private Card3D GetCardForOption(Card3D playedCard, Card3D actionOwner, ActionSelection.EnergyFillDisplayMode mode)
    {
        switch (mode)
        {
            // None and ActionOwner both map to the card that started the selection; AttackOwner
            // and any other value map to the option's parent card.
            case ActionSelection.EnergyFillDisplayMode.None:
            case ActionSelection.EnergyFillDisplayMode.ActionOwner:
                return playedCard;
            case ActionSelection.EnergyFillDisplayMode.AttackOwner:
            default:
                return actionOwner;
        }
    }

    private bool ShouldShowEnergy(ActionSelection.EnergyFillDisplayMode mode)
    {
        // Energy is shown for every mode except None.
        return mode != ActionSelection.EnergyFillDisplayMode.None;
    }

    public override void OnTimeExpired()
    {
        // The base call unhooks the interrupt handler and closes back to the triggering menu
        // before the first option is submitted.
        base.OnTimeExpired();
        // Index 0 is submitted whether or not option 0 produced a UI entry.
        SelectOption(0); // Just do the first option
    }
}
