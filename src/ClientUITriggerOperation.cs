/*
 * Plays the client-side UI for one server UI trigger, chosen by its trigger key. It covers
 * mulligans, setup banners and timers, coin-flip messages, info banners, rock-paper-scissors
 * results, attack-response effects, knockouts and V-Union splits. Cases that wait on an effect or
 * animation set awaitingCompletedUiTrigger and poll it each frame until a callback clears it. The
 * operation exits early when the trigger is not revealed to the local player. Otherwise it marks
 * itself completed normally after the switch.
 */
using System.Collections;
using MatchLogic;
using static Board;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class ClientUiTriggerOperation : MatchOperation
{
    /// <summary>
    /// Compared with uiTriggerDelta.value in the TRAINER_CARD_CONVERSION case to detect a split.
    /// </summary>
    private static readonly int VUnionSplitValue = 0;
    private static readonly int VUnionMergeValue = 1;
    private CreateUITriggerModification mod;
    /// <summary>
    /// Shared wait flag for COMM_IN and knockouts: it is set before the effect starts and cleared
    /// by MarkUiTriggerComplete, directly or through MarkCardKOMotionComplete.
    /// </summary>
    private bool awaitingCompletedUiTrigger = false;
    private IRainierDynamicStringProvider _dynamicStringProvider;
    /// <summary>
    /// Creates the provider on first use from the localization, card database and game settings
    /// singletons, then reuses it.
    /// </summary>
    private IRainierDynamicStringProvider dynamicStringProvider
    {
        get
        {
            if (_dynamicStringProvider == null)
            {
                _dynamicStringProvider = DynamicStringProviderFactory.CreateDynamicStringProvider(
                    LANNOLIX.Localization.LocalizationManager.Instance, ManagerSingleton<CardDatabaseManager>.instance, ManagerSingleton<GameSettingsEndpoint>.instance);
            }
            return _dynamicStringProvider;
        }
    }

    public ClientUiTriggerOperation(MatchOperationResult operation, CreateUITriggerModification mod) : base(operation)
    {
        this.mod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        // && binds tighter than ||, so this reads as (hidden from P1 and local is P1) or (hidden
        // from P2 and local is P2). For example, player 1 with revealToP1 false skips all UI.
        if (!mod.revealToP1 && NetworkMatchController.isPlayer1 || !mod.revealToP2 && !NetworkMatchController.isPlayer1)
        {
            operationCompletedNormally = true;
            yield break;
        }

        switch (mod.uiTriggerDelta.triggerKey)
        {
            case ClientTrigger.MULLIGAN_SHOW_HAND:
                {
                    // The stored mulligan is shown once and then cleared so a later trigger cannot
                    // replay it.
                    if (RevealOperation.mulligan != null)
                        yield return RevealOperation.mulligan.ShowMulligans();
                    RevealOperation.mulligan = null;
                    break;
                }
            // These knockout-starter keys need no client UI.
            case ClientTrigger.P1_KO_STARTER:
                {
                    break;
                }
            case ClientTrigger.P2_KO_STARTER:
                {
                    break;
                }
            case ClientTrigger.SETUP_STATUS:
                {
                    //show setup timer if is a start to end or start to ready setup.

                    if (NetworkMatchController.currentMatchInfo.isPlayer1 && NetworkMatchController.currentMatchInfo.GetBoardState().p1Active == null)
                    {
                        // For the local player with no active card, the first hand card with any
                        // placeable position arms the action timer. When the timer expires it
                        // places that card as the starter; the break stops after one card.
                        foreach (var card in NetworkMatchController.currentMatchInfo.GetBoardState().p1Hand)
                        {
                            var cardInfo = RainierClientSDK.CardInfo.Get(card.entityID);
                            if (cardInfo != null && cardInfo.placeableBoardPos.Count > 0)
                            {
                                MatchManager.instance.actionTimer.StartTimer(() =>
                                {
                                    MatchNetworkParser.PlaceStarter(card.entityID);
                                });
                                break;
                            }
                        }
                    }
                    if (!NetworkMatchController.currentMatchInfo.isPlayer1 && NetworkMatchController.currentMatchInfo.GetBoardState().p2Active == null)
                    {
                        foreach (var card in NetworkMatchController.currentMatchInfo.GetBoardState().p2Hand)
                        {
                            var cardInfo = RainierClientSDK.CardInfo.Get(card.entityID);
                            if (cardInfo != null && cardInfo.placeableBoardPos.Count > 0)
                            {
                                MatchManager.instance.actionTimer.StartTimer(() =>
                                {
                                    MatchNetworkParser.PlaceStarter(card.entityID);
                                });
                                break;
                            }
                        }
                    }

                    // The body and locParams are turned into display text, and value picks the
                    // banner's setup status.
                    string setupMessageTranslated = dynamicStringProvider.UpdateSelectionLocStrings(mod.uiTriggerDelta.body, mod.locParams);
                    MatchManager.instance.ShowSetupBanner(mod.uiTriggerDelta.value, setupMessageTranslated);
                    // Started on MatchManager so the delayed re-evaluation runs on its own; this
                    // operation does not wait for it.
                    if (mod.uiTriggerDelta.value == (int)SetupStatus.IN_PROGRESS)
                        MatchManager.instance.StartCoroutine(DelayEvaluationForCardActions());
                    break;
                }
            case ClientTrigger.COIN_FLIP:
                {
                    // Value 1 or more opens the coin overlay and doubles as the seconds the
                    // message holds. For example, value 3 with a body shows the text for 3
                    // seconds; value 0 closes the overlay and message bar.
                    if (mod.uiTriggerDelta.value >= 1)
                    {
                        MatchManager.instance.coinFlip.Open(CoinFlipOverlay.CoinFlipMode.Standard, true);

                        if (!string.IsNullOrEmpty(mod.uiTriggerDelta.body))
                        {
                            var message = dynamicStringProvider.UpdateSelectionLocStrings(mod.uiTriggerDelta.body, mod.locParams);
                            float fontSize = MatchManager.instance.IsLandscapeMatch ? 0.35f : 0.4f;
                            MatchManager.instance.MessageBarScreenSpace.Setup(message, null, fontSize);
                            yield return new WaitForSeconds(mod.uiTriggerDelta.value);
                        }
                    }
                    else
                    {
                        MatchManager.instance.coinFlip.Close();
                        MatchManager.instance.MessageBarScreenSpace.Close();
                    }
                    break;
                }
            case ClientTrigger.INFO_O_METER:
                {
                    // Value gives the seconds the banner stays before the message bar is closed.
                    var translatedMessage = dynamicStringProvider.UpdateSelectionLocStrings(mod.uiTriggerDelta.body, mod.locParams);
                    MatchManager.instance.ShowGenericBanner(translatedMessage);
                    yield return new WaitForSeconds(mod.uiTriggerDelta.value);
                    MatchManager.instance.MessageBarScreenSpace.Close();
                    break;
                }
            case ClientTrigger.RPS_RESULT:
                {
                    // The body holds two selections separated by a slash. Player 1 passes parts[0]
                    // first and player 2 passes parts[1] first, so "X/Y" appears swapped between
                    // the two clients.
                    string[] parts = mod.uiTriggerDelta.body.Split('/');
                    MatchManager.instance.RpsResult.SetupWithBothKnownSelections
                        (
                        NetworkMatchController.isPlayer1 ? parts[0] : parts[1],
                        NetworkMatchController.isPlayer1 ? parts[1] : parts[0],
                        (RPSPlayerResult)mod.uiTriggerDelta.value
                        );
                    yield return new WaitForSeconds(MatchManager.instance.paths.uiOp_RPS_lingerDuration);
                    MatchManager.instance.RpsResult.Close();
                    break;
                }
            case ClientTrigger.COMM_IN:
                {
                    string targetCardID = mod.uiTriggerDelta.body;
                    // Body names the attacked card and value selects the response effect.
                    ActionVFX responseCode = (ActionVFX)mod.uiTriggerDelta.value;

                    // Without an FX manager the case ends at once, before the wait flag is set.
                    if (!FXManager.instance)
                        break;

                    awaitingCompletedUiTrigger = true;

                    Card3D attackedCard = MatchManager.instance.GetCard(targetCardID, BoardPos.PLAY, BOARD_INDEX_NOT_APPLICABLE);
                    // The wait happens only when the card is found; the spawn call receives
                    // MarkUiTriggerComplete as its completion callback.
                    if (attackedCard != null)
                    {
                        FXManager.instance.SpawnAttackResponseFX(responseCode, attackedCard, MarkUiTriggerComplete);
                        while (awaitingCompletedUiTrigger)
                            yield return null;
                    }
                    break;
                }
            case ClientTrigger.KNOCKED_OUT:
                {
                    yield return HandleKnockoutFlow();
                    break;
                }

            case ClientTrigger.TRAINER_CARD_CONVERSION:
                {
                    // On a split (value 0), the card named by the body leaves combo-parent mode;
                    // any other value changes nothing.
                    if (mod.uiTriggerDelta.value == VUnionSplitValue)
                    {
                        MatchManager.instance.GetCard(mod.uiTriggerDelta.body, BoardPos.PLAY, BOARD_INDEX_NOT_APPLICABLE).SetToComboParentMode(false);
                    }

                    break;
                }
            default:
                {
                    break;
                }
        }
        operationCompletedNormally = true;
    }

    /// <summary>
    /// Plays the knockout sound and hands the card to the knockout mover. It queues a completion
    /// event that fires even on cancel, sets the KO flag, attaches looping idle particles and
    /// triggers board effects for the card's side. It then waits each frame until the motion
    /// completes.
    /// </summary>
    private IEnumerator HandleKnockoutFlow()
    {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.knockedOut);
        awaitingCompletedUiTrigger = true;
        var knockoutCardInstanceId = mod.uiTriggerDelta.body;
        Card3D card = MatchManager.instance.GetCard(knockoutCardInstanceId, BoardPos.PLAY, BOARD_INDEX_NOT_APPLICABLE);
        card.positioner.SetMover(MatchManager.instance.KnockoutMover);
        card.positioner.QueueAnimation(
            new CardAnimEventTrigger(
                new CardAnimEventTrigger.CardAnimEvent(MarkCardKOMotionComplete), triggerOnCancel: true));
        card.SetKoFlag(true);

        // play ko effects that need to loop
        card.AttachKnockoutEffectParticles(ManagerSingleton<FXManager>.instance.SpawnKnockoutFX(KnockoutEffectType.KO_Idle));
        ManagerSingleton<FXManager>.instance.ProcessBoardEffects(CustomBoardFXType.Ko, card.playerID == PlayerID.LOCAL);
        while (awaitingCompletedUiTrigger)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Adapts the positioner-event signature to MarkUiTriggerComplete; the positioner is not used.
    /// </summary>
    void MarkCardKOMotionComplete(CardPositioner whatCard)
    {
        MarkUiTriggerComplete();
    }

    private void MarkUiTriggerComplete() => awaitingCompletedUiTrigger = false;

    /// <summary>
    /// Waits the configured delay before asking MatchManager to re-evaluate which cards have
    /// possible actions.
    /// </summary>
    private IEnumerator DelayEvaluationForCardActions()
    {
        yield return new WaitForSeconds(MatchManager.instance.paths.uiOp_cardActionEvalDelay);
        MatchManager.instance.ReEvaluateCardsForPossibleActions(false);
    }
}
