/*
 * Fills the base class's customSelectionBuilder with a text selection drawer: a number wheel, a
 * rock-paper-scissors picker, an energy type picker or a default button list, with infinite scroll
 * checked first. A null selection still produces a drawer, with one placeholder option and an
 * empty description. The card region sizer is tied to the drawer's rect before the drawer is
 * filled. Default buttons store their commands in textOverlay.storedCallbacks, so this view's
 * CleanUp has nothing to release.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.UI;

public class TextSelectionOverlayCustomView_V : PlayerSelectionOverlayCustomView_V, IModalContainerUser
{
    TextSelectionOverlay textOverlay;
    [SerializeField] private RectSizeDeltaComplement cardRegionSizer;

    public ModalDrawerBuilder GetModalBuilder() => customSelectionBuilder;
    
    public override void CleanUp() {}

    protected override void SetupModalDrawer(MatchLogic.PlayerSelection selection, ModalDrawerBuilder drawerBuilder)
    {
        // overlay comes from the base class, and the cast throws if it is not a
        // TextSelectionOverlay.
        textOverlay = (TextSelectionOverlay)overlay;

        cardRegionSizer.SetDrivingRect(drawerBuilder.Drawer.ControlledRect);
        MonoSingleton<MatchManager>.instance.HideSetupBanner();

        List<string> options;
        // With a null selection, only the default branch below is reachable, so the placeholder
        // option becomes its single button.
        if (selection != null)
        {
            options = textOverlay.GetOptions();
        }
        else
        {
            options = new List<string>();
            options.Add("No Options");
        }

        List<ModalDrawerOption.ModalOptionSetupData> entries = new List<ModalDrawerOption.ModalOptionSetupData>();
        // Only the wheel layout sets a speaker; the other layouts pass UNKNOWN.
        PlayerID speakingTo = PlayerID.UNKNOWN;

        MatchLogic.TextSelection textSelection = selection?.variableSelection as MatchLogic.TextSelection;
        
        string selectionDescription;
        
        if (selection != null && selection.variableSelection.variableSelectionSettings.selectionMethod == MatchLogic.VariableSelectionSettings.SelectionMethod.INFINITE_SCROLL)
        {
            // When the origin card's name is not found, the header falls back to a localized
            // string.
            if (!MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID(selection.originCardEntityID, out selectionDescription))
            {
                selectionDescription = LocalizationManager.Instance.GetString("pick_number_header");
            }
            
            entries = GetNumberWheelSetupList(selection, options);
            speakingTo = PlayerID.LOCAL;
        }
        else if(textSelection != null && textSelection.selectionType == MatchLogic.TextSelection.SelectionType.ROCK_PAPER_SCISSORS)
        {
            //RPS
            MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID(selection.originCardEntityID, out selectionDescription);
            // The RPS option here gets a null callback instead of a close command.
            entries = GetRPSSetupList(selection);
        }
        else if (textSelection != null && textSelection.selectionType == MatchLogic.TextSelection.SelectionType.ENERGY_TYPE)
        {
            MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID(selection.originCardEntityID, out selectionDescription);
            entries = GetEnergySelectSetupList(selection, options);
        }
        else
        {
            // The default layout takes its header from the selection description, or an empty
            // string when there is no selection.
            selectionDescription = selection != null ? PlayerSelectionOverlay.GetSelectionDescription(selection) : string.Empty;
            entries = GetDefaultTextSelectionSetupList(options);
        }
        
        //Header String comes from selection;
        string plLocID = selection != null ? PlayerSelectionOverlay.GetSelectionDescription(selection) : string.Empty;
        
        // In every layout, selectionDescription becomes the drawer header.
        ModalDrawerSetupData setupData = new ModalDrawerSetupData(
            selectionDescription,
            new BottomButtonSetup(false, "global_close"),
            GetBoardInspectionAuxSetup(overlay),
            ModalElementContainer.BlockerState.BLOCK,
            UIDrawer.ModalDrawerHeaderType.DEFAULT,
            true,
            true,
            null,
            speakingTo);

        drawerBuilder.SetupModalDrawer(setupData, entries);
    }

    private List<ModalDrawerOption.ModalOptionSetupData> GetDefaultTextSelectionSetupList(List<string> options)
    {
        // Example: three options give three buttons that select 0, 1 and 2. Each command is kept
        // in textOverlay.storedCallbacks with AutoRecycle off, so the overlay holds it rather than
        // this view.
        List<SimpleButtonModalOption.SimpleButtonSetupData> setupList = new List<SimpleButtonModalOption.SimpleButtonSetupData>(options.Count);

        for (var i = 0; i < options.Count; i++)
        {
            ICommand cmd = Command.Obtain(textOverlay, i, (TextSelectionOverlay txtOverlay, int selectedButtonIndex) => txtOverlay.SelectOption(selectedButtonIndex));
            cmd.AutoRecycle = false;
            textOverlay.storedCallbacks.Add(cmd);

            Button.ButtonClickedEvent buttonClickEvent = new Button.ButtonClickedEvent();
            buttonClickEvent.AddListener(cmd.Execute);

            setupList.Add(new SimpleButtonModalOption.SimpleButtonSetupData(options[i], buttonClickEvent));
        }

        // Copies into a list of the base setup type, because List<T> is not covariant.
        return new List<ModalDrawerOption.ModalOptionSetupData>(setupList);
    }
    
    private List<ModalDrawerOption.ModalOptionSetupData> GetRPSSetupList(MatchLogic.PlayerSelection selection)
    {
        //Message string = specified description
        string plLocID = dynamicStringProvider.UpdateSelectionLocStrings(
            selection.variableSelection.variableSelectionSettings.plLocID,
            selection.variableSelection.locParams);

        List<ModalDrawerOption.ModalOptionSetupData> entries = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(plLocID, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new SelectRPSModalOption.SelectRPSSetupData(textOverlay, null)
        };
        return entries;
    }
    
    private List<ModalDrawerOption.ModalOptionSetupData> GetNumberWheelSetupList(MatchLogic.PlayerSelection selection, List<string> options)
    {
        string description = dynamicStringProvider.UpdateSelectionLocStrings(
            selection.variableSelection.variableSelectionSettings.plLocID,
            selection.variableSelection.locParams);
        
        List<ModalDrawerOption.ModalOptionSetupData> entries = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(description, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new InfiniteWheelModalOption.InfiniteWheelSetupData(options, textOverlay.SelectOption)
        };
        return entries;
    }
    
    /// <summary>
    /// The energy types are converted from the options list passed in, which comes from the
    /// overlay.
    /// </summary>
    private List<ModalDrawerOption.ModalOptionSetupData> GetEnergySelectSetupList(MatchLogic.PlayerSelection selection, List<string> options)
    {
        string description = dynamicStringProvider.UpdateSelectionLocStrings(
            selection.variableSelection.variableSelectionSettings.plLocID,
            selection.variableSelection.locParams);
        
        List<ModalDrawerOption.ModalOptionSetupData> entries = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(description, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new EnergyTextSelectModalOption.EnergyTextSelectSetupData(textOverlay,
                EnergyTextSelectModalOption.ConvertTextEntriesToEnergyTypeList(options))
        };
        return entries;
    }

    /// <summary>
    /// This view does not show submission errors, and a timer expiry does nothing.
    /// </summary>
    public override void ShowSubmissionError(string errorTitle, string errorBody, string errorButtonText, Button.ButtonClickedEvent errorAction) {}
    
    public override void OnTimerExpired()
    {
    }
}
