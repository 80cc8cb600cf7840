/*
 * Builds the modal popup for a text selection in one of four layouts: a number wheel, a
 * rock-paper-scissors picker, an energy type picker, or a default list with one button per option.
 * SetupCustomSelectionUI picks the layout from the selection method and the TextSelection type,
 * checking infinite scroll first, and hands the popup and entry data to the in-scene builder. Each
 * default button wraps a pooled command with AutoRecycle turned off. These commands are held in
 * buttonCommands until CleanUp recycles them. Menu transitions hide, show or close the builder's
 * drawer and toggle the background image.
 */
using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Localization;
using _Rainier.Scripts.Decorators;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.UI;

public class TextSelectionOverlayCustomView_H : PlayerSelectionOverlayCustomView, IModalContainerUser
{
    /// <summary>
    /// Used to convert a region's pivot into screen space when placing the popup.
    /// </summary>
    [SerializeField] private Canvas parentCanvas;
    [SerializeField][RequiredDecorator("Need in-scene popup builder so it doesn't clash with global overlay builder.")] private ModalDrawerBuilder popupBuilder;
    [SerializeField] private RectTransform popupSidePositionRegion;
    [SerializeField] private RectTransform popupCentralPositionRegion;
    [SerializeField] private Image bgImage;
    [SerializeField] private DynamicButtonStyleSave submitButtonStyle;
    /// <summary>
    /// Assigned only by an infinite-scroll setup. SubmitOnBottomButtonClick reads it, and that
    /// button exists only in the wheel layout.
    /// </summary>
    private InfiniteWheelModalOption spawnedWheelOption;
    private TextSelectionOverlay textOverlay;
    [SerializeField] private int numColumns = 2;
    /// <summary>
    /// Holds the commands made for default-layout buttons, because their AutoRecycle is off.
    /// CleanUp releases them.
    /// </summary>
    private List<ICommand> buttonCommands = new List<ICommand>();

    public ModalDrawerBuilder GetModalBuilder() => popupBuilder;
    
    public override void OnOpen(BattleMenu PreviousMenu) {}
    public override void OnClose(BattleMenu NextMenu) => popupBuilder.CloseDrawer();

    /// <summary>
    /// Snaps the drawer shut when the component is disabled, instead of calling CloseDrawer as
    /// OnClose does.
    /// </summary>
    protected virtual void OnDisable()
    {
        popupBuilder.Drawer.SnapClosed();
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        // Hides the drawer and background while another menu is on top. OnReturn shows both again.
        popupBuilder.Drawer.Hide();
        bgImage.enabled = false;
    }
    public override void OnReturn(BattleMenu PreviousMenu)
    {
        popupBuilder.Drawer.Show();
        bgImage.enabled = true;
    }
    
    public override void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, MatchLogic.PlayerSelection selection)
    {
        // The cast throws if the overlay is not a TextSelectionOverlay. Every layout helper below
        // reads textOverlay, so it must be assigned first.
        textOverlay = (TextSelectionOverlay)overlay;

        ModalPopupSetupData popupSetup;
        List<ModalDrawerOption.ModalOptionSetupData> entries;

        MatchLogic.TextSelection textSelection = selection.variableSelection as MatchLogic.TextSelection;
        // Infinite scroll wins even for an RPS or energy selection. A variableSelection that is
        // not a TextSelection falls through to the default layout.
        if (selection.variableSelection.variableSelectionSettings.selectionMethod == MatchLogic.VariableSelectionSettings.SelectionMethod.INFINITE_SCROLL)
        {
            SetupInfiniteScrollMethod(selection, out popupSetup, out entries);
        }
        else if (textSelection != null && textSelection.selectionType == MatchLogic.TextSelection.SelectionType.ROCK_PAPER_SCISSORS)
        {
            SetupRPSSelectionMethod(selection, out popupSetup, out entries);
        }
        else if (textSelection != null && textSelection.selectionType == MatchLogic.TextSelection.SelectionType.ENERGY_TYPE)
        {
            SetupEnergyTypeSelectionMethod(selection, out popupSetup, out entries);
        }
        else
        {
            SetupDefaultTextSelectionMethod(selection, out popupSetup, out entries);
        }

        popupBuilder.SetupModalDrawer(popupSetup, entries);

        // The wheel option is looked up after SetupModalDrawer, because it is read from the drawer
        // that call populates.
        if(selection.variableSelection.variableSelectionSettings.selectionMethod == MatchLogic.VariableSelectionSettings.SelectionMethod.INFINITE_SCROLL)
            spawnedWheelOption = popupBuilder.Drawer.GetFirstDrawerOptionOfType<InfiniteWheelModalOption>();
    }

    private void SubmitOnBottomButtonClick()
    {
        // Passes the select button click to the wheel's own submit handling.
        spawnedWheelOption.SubmitClicked();
    }

    /// <summary>
    /// Builds a message line followed by one button per option, each selecting its own index.
    /// Example: options A and B give three entries: the message, A selecting 0, and B selecting 1.
    /// The header stays empty when the entity ID is empty or when the card or database row is not
    /// found.
    /// </summary>
    private void SetupDefaultTextSelectionMethod(MatchLogic.PlayerSelection selection, out ModalPopupSetupData popupSetup, out List<ModalDrawerOption.ModalOptionSetupData> entries)
    {
        List<SimpleButtonModalOption.SimpleButtonSetupData> optionSetupsList = new List<SimpleButtonModalOption.SimpleButtonSetupData>();
        List<string> options = textOverlay.GetOptions();
        for (int i = 0; i < options.Count; i++)
        {
            Button.ButtonClickedEvent buttonClickEvent = CreateClickEventForIndexSelection(i);
            optionSetupsList.Add(new SimpleButtonModalOption.SimpleButtonSetupData(options[i], buttonClickEvent));
        }

        // get the card name if its available
        string cardName = "";
        if (!string.IsNullOrEmpty(selection.originCardEntityID))
        {
            var cardInfo = CardInfo.Get(selection.originCardEntityID);
            if (cardInfo != null)
            {
                var cardAssetRow = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(cardInfo.cardSourceID);
                if (cardAssetRow != null)
                {
                    cardName = cardAssetRow.LocalizedCardName;
                }
            }
        }
        
        // The region's width becomes the popup width, and its pivot, converted through
        // parentCanvas, becomes the screen-space position.
        RectTransform regionRect = GetRectTransformToDefinePopupBoundary(selection);
        popupSetup = new ModalPopupSetupData(
            cardName,
            new List<BottomButtonSetup>(),
            GetBoardInspectionAuxSetup(textOverlay),
            ModalElementContainer.BlockerState.BLOCK,
            regionRect.rect.width,
            regionRect.GetPivotInScreenSpace(parentCanvas),
            ModalPopupSetupData.PositionMode.SCREEN_SPACE);
        
        //Create the whole setup list
        string plLocID = dynamicStringProvider.UpdateSelectionLocStrings(
            selection.variableSelection.variableSelectionSettings.plLocID,
            selection.variableSelection.locParams);
        // The capacity covers the message line plus every option button.
        entries = new List<ModalDrawerOption.ModalOptionSetupData>(1+optionSetupsList.Count)
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(plLocID, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
        };
        entries.AddRange(optionSetupsList);
    }

    private void SetupInfiniteScrollMethod(MatchLogic.PlayerSelection selection,
        out ModalPopupSetupData popupSetup,
        out List<ModalDrawerOption.ModalOptionSetupData> entries)
    {
        // one of the options is invalid (0) so the top will be empty
        List<string> options = textOverlay.GetOptions(); 
        // The message text comes from the selection's loc ID filled with its loc parameters.
        string plLocID = dynamicStringProvider.UpdateSelectionLocStrings(
            selection.variableSelection.variableSelectionSettings.plLocID,
            selection.variableSelection.locParams);
        
        Button.ButtonClickedEvent buttonClickedEvent = new Button.ButtonClickedEvent();
        buttonClickedEvent.AddListener(SubmitOnBottomButtonClick);
        
        // The wheel popup is anchored at the origin with the common popup width, and its single
        // bottom button submits through SubmitOnBottomButtonClick. The wheel reports the chosen
        // value through textOverlay.SelectOption.
        popupSetup = new ModalPopupSetupData(
            "pick_number_header",
            null,
            new List<BottomButtonSetup>()
            {
                new BottomButtonSetup(true,"global_select",false,buttonClickedEvent, submitButtonStyle)
            },
            GetBoardInspectionAuxSetup(textOverlay),
            ModalElementContainer.BlockerState.BLOCK,
            CommonPopupSettings.PopupWidth,
            new Vector2(0,0),
            ModalPopupSetupData.PositionMode.ANCHORED_POS, 
            null,
            new ModalPopup.FancyHeaderSetup(" ", null, PlayerID.LOCAL));
        
        List<ModalDrawerOption.ModalOptionSetupData> entriesCopy = new List<ModalDrawerOption.ModalOptionSetupData>
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(plLocID, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new InfiniteWheelModalOption.InfiniteWheelSetupData(options,textOverlay.SelectOption),
        };
        entries = entriesCopy;
    }
    
    /// <summary>
    /// The header is the origin card's name and the message is the selection description. The RPS
    /// option is given a callback that closes this view's drawer.
    /// </summary>
    private void SetupRPSSelectionMethod(MatchLogic.PlayerSelection selection, out ModalPopupSetupData popupSetup, out List<ModalDrawerOption.ModalOptionSetupData> entries)
    {
        //Heading string = card name
        MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID(selection.originCardEntityID, out string cardName);
        
        //Message string = specified description
        string description = dynamicStringProvider.UpdateSelectionLocStrings(
            selection.variableSelection.variableSelectionSettings.plLocID,
            selection.variableSelection.locParams);
        
        RectTransform regionRect = GetRectTransformToDefinePopupBoundary(selection);
        popupSetup = new ModalPopupSetupData(
            cardName,
            new List<BottomButtonSetup>(),
            GetBoardInspectionAuxSetup(textOverlay),
            ModalElementContainer.BlockerState.BLOCK,
            regionRect.rect.width,
            regionRect.GetPivotInScreenSpace(parentCanvas),
            ModalPopupSetupData.PositionMode.SCREEN_SPACE);
        
        entries = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(description, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new SelectRPSModalOption.SelectRPSSetupData(textOverlay, Command.Obtain(this, (TextSelectionOverlayCustomView_H thisView) => thisView.CloseModalPopup()).Execute)
        };
    }

    /// <summary>
    /// The energy picker's types are converted from the TextSelection's own options.
    /// </summary>
    private void SetupEnergyTypeSelectionMethod(MatchLogic.PlayerSelection selection, out ModalPopupSetupData popupSetup, out List<ModalDrawerOption.ModalOptionSetupData> entries)
    {
        // the options passed in from selection is junk since we only send multiselect count
        List<string> options = textOverlay.GetOptions();

        
        string plLocID = dynamicStringProvider.UpdateSelectionLocStrings(
            selection.variableSelection.variableSelectionSettings.plLocID,
            selection.variableSelection.locParams);

        //Heading string = card name
        MonoSingleton<MatchManager>.instance.TryGetCardNameFromEntityID(selection.originCardEntityID, out string cardName);
        
        RectTransform regionRect = GetRectTransformToDefinePopupBoundary(selection);
        popupSetup = new ModalPopupSetupData(
            cardName,
            new List<BottomButtonSetup>(),
            GetBoardInspectionAuxSetup(textOverlay),
            ModalElementContainer.BlockerState.BLOCK,
            regionRect.rect.width,
            regionRect.GetPivotInScreenSpace(parentCanvas),
            ModalPopupSetupData.PositionMode.SCREEN_SPACE);

        // SetupCustomSelectionUI routes here only when variableSelection is a TextSelection of
        // energy type, so the cast holds for that caller.
        MatchLogic.TextSelection textSelection = (MatchLogic.TextSelection)selection.variableSelection;

        entries = new List<ModalDrawerOption.ModalOptionSetupData>()
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(plLocID, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText),
            new EnergyTextSelectModalOption.EnergyTextSelectSetupData(textOverlay,
                EnergyTextSelectModalOption.ConvertTextEntriesToEnergyTypeList(textSelection.options))
        };
    }
    
    /// <summary>
    /// Instead of defining the boundary per selection type, it may be better to allow builder-configurable RectTransforms that
    /// you select based on the selection details.
    /// </summary>
    private RectTransform GetRectTransformToDefinePopupBoundary(MatchLogic.PlayerSelection selection)
    {
        // A selection whose origin entity resolves to a CardInfo uses the side region. Every other
        // selection, including one with an unknown ID, uses the central region.
        CardInfo cardInfo = CardInfo.Get(selection.originCardEntityID);
        if (cardInfo != null)
        {
            // likely came from some card
            return popupSidePositionRegion;
        }
        // possibly came from a global context
        return popupCentralPositionRegion;
    }

    private Button.ButtonClickedEvent CreateClickEventForIndexSelection(int i)
    {
        Button.ButtonClickedEvent buttonEvent = new Button.ButtonClickedEvent();
        // Each button gets its own pooled command bound to index i. With AutoRecycle off, the
        // command is not recycled on its own and stays tracked until CleanUp.
        ICommand cmd = Command.Obtain(i, textOverlay, (int index, TextSelectionOverlay txtOverlay) => txtOverlay.SelectOption(index));
        buttonEvent.AddListener(cmd.Execute);
        cmd.AutoRecycle = false;
        buttonCommands.Add(cmd);

        return buttonEvent;
    }

    public override void CleanUp()
    {
        // The list is cleared here, so calling CleanUp a second time does not recycle the same
        // commands again.
        foreach (var cmd in buttonCommands)
        {
            cmd.Recycle();
        }
        buttonCommands.Clear();
    }

    void CloseModalPopup()
    {
        popupBuilder.CloseDrawer();
    }

    /// <summary>
    /// This view does not show submission errors.
    /// </summary>
    public override void ShowSubmissionError(string errorTitle, string errorBody, string errorButtonText, Button.ButtonClickedEvent errorAction) {}
    
    /// <summary>
    /// When the timer expires, the drawer closes without a selection being made.
    /// </summary>
    public override void OnTimerExpired()
    {
        CloseModalPopup();
    }
}
