/*
 * Shows one player's global status effects as a positive list and a negative list. Open stores the
 * player, builds the header with that player's name, builds both lists and passes them to the
 * custom view. RefreshDisplayedStatusEffects rebuilds the lists for the stored player. Each
 * lifecycle override notifies the view before the base menu.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using MatchLogic;
using RainierClientSDK;

public class GlobalStatusEffectsOverlay : BattleMenu
{
    [SerializeField] private string globalStatusEffectsLocID;
    [SerializeField] private FancyHeader menuHeader;
    [SerializeField] private GlobalStatusConditionOverlayCustomView customView;
    
    protected override BattleMenuCustomView CustomView => customView;
    public override bool ShowBackButton => true;

    private PlayerID currentDisplayedPlayer;
    
    /// <summary>
    /// Refreshing relies on the player stored here, so this overload must run before
    /// RefreshDisplayedStatusEffects.
    /// </summary>
    public void Open(PlayerID whichPlayer)
    {
        currentDisplayedPlayer = whichPlayer;
        
        menuHeader.Setup(whichPlayer, null, globalStatusEffectsLocID, NetworkMatchController.GetPlayerName(whichPlayer));
        GetGlobalStatusListsForPlayer(whichPlayer, out List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffectDataList, out List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffectDataList);
        customView.Setup(this, positiveEffectDataList, negativeEffectDataList);

        Open();
    }
    
    public enum StatusEffectQuality
    {
        POSITIVE,
        NEGATIVE
    }

    private static void GetGlobalStatusListsForPlayer(PlayerID whichPlayer, out List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffects, out List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffects)
    {
        // LOCAL maps to this client's player info; any other value maps to the opponent.
        PlayerInfo targetPlayer = whichPlayer == PlayerID.LOCAL ? NetworkMatchController.currentMatchInfo.myPlayerInfo : NetworkMatchController.currentMatchInfo.opPlayerInfo;

        // Effects whose status effect hides its visuals from the client are filtered out of both
        // lists before the entries are generated.
        positiveEffects = EffectDescriptionGenerator.GetEntriesForEffects(true, targetPlayer.posStatusEffects.Where((AppliedStatusEffect effect) => !effect.statusEffect.hideVisualsFromClient), targetPlayer.isPlayer1, true, false);
        negativeEffects = EffectDescriptionGenerator.GetEntriesForEffects(false, targetPlayer.negsStatusEffects.Where((AppliedStatusEffect effect) => !effect.statusEffect.hideVisualsFromClient), targetPlayer.isPlayer1, true, false);
    }

    public void RefreshDisplayedStatusEffects()
    {
        GetGlobalStatusListsForPlayer(currentDisplayedPlayer, out List<CardDescriptionModalOption.CardDescriptionSetupData> positiveEffectDataList, out List<CardDescriptionModalOption.CardDescriptionSetupData> negativeEffectDataList);
        customView.Refresh(positiveEffectDataList, negativeEffectDataList);
    }

    
    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        customView.OnOpen(PreviousMenu);
        base.OnOpen(PreviousMenu);
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        customView.OnReturn(PreviousMenu);
        base.OnReturn(PreviousMenu);
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        customView.OnClose(NextMenu);
        base.OnClose(NextMenu);
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        customView.OnLeave(NextMenu);
        base.OnLeave(NextMenu);
    }

}
