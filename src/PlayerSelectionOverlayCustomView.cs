/*
 * Shared base for selection-overlay views. It keeps a list of card slots registered from outside,
 * which subclasses animate and ClearAllSlots empties, builds the board-inspection auxiliary button
 * and creates a string provider on first use. Subclasses supply setup, cleanup, error display and
 * timer handling.
 */
using System.Collections.Generic;
using MatchLogic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public abstract class PlayerSelectionOverlayCustomView : BattleMenuCustomView
{

    private IRainierDynamicStringProvider _dynamicStringProvider;
    /// <summary>
    /// Created on the first read and cached afterwards, so the singleton managers it reads must
    /// exist by then.
    /// </summary>
    protected IRainierDynamicStringProvider dynamicStringProvider => _dynamicStringProvider ?? (_dynamicStringProvider = DynamicStringProviderFactory.CreateDynamicStringProvider(LocalizationManager.Instance, ManagerSingleton<CardDatabaseManager>.instance, ManagerSingleton<GameSettingsEndpoint>.instance));

    protected List<CardRectTransformMover> allSlots = new List<CardRectTransformMover>();

    [SerializeField] private Texture inspectBoardIcon; 
    
    public virtual bool ControlsActivatedCardPositioner
    {
        get
        {
            return false;
        }
    }

    public void RegisterCardSlots(List<CardRectTransformMover> cardMovers)
    {
        // Appends without checking for duplicates, so registering the same movers twice lists them
        // twice until ClearAllSlots runs.
        allSlots.AddRange(cardMovers);
    }

    public abstract void SetupCustomSelectionUI(PlayerSelectionOverlay overlay, PlayerSelection selection);

    protected AuxiliaryButtonSetup GetBoardInspectionAuxSetup(PlayerSelectionOverlay overlay)
    {
        Button.ButtonClickedEvent overlayButtonEvent = new Button.ButtonClickedEvent();
        overlayButtonEvent.AddListener(MonoSingleton<MatchManager>.instance.OpenBoardInspection);
        return new AuxiliaryButtonSetup(true, overlayButtonEvent, inspectBoardIcon, "match_inspect_board");
    }

    public void ClearAllSlots()
    {
        allSlots.Clear();
    }


    public abstract void CleanUp();
    public abstract void ShowSubmissionError(string errorTitleLocID, string errorBodyLocID, string errorButtonTextLocID, Button.ButtonClickedEvent errorAction);
    public abstract void OnTimerExpired();

}
