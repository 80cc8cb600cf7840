/*
 * Match indicator that walks the player through the stack card overlay of one card. WaitForAction
 * waits for animations, calls BlockOtherCards until ftueCardsSet is true, calls FocusBlockDrag on
 * the focused card, waits for the overlay to open, then acts on cardElement: pointing an arrow at
 * a stat, focusing buffs or debuffs, or focusing the Close button. Card, Close, Buffs and Debuffs
 * advance the state themselves; the stat elements leave closing paused and rely on another
 * behaviour to move on.
 */
using System;
using System.Collections;
using UnityEngine;


public class FTUEStackOverlayIndicator : RainierMatchIndicator
{
    /// <summary>
    /// cardID, cardLocation and opponentCard identify the card passed to BlockOtherCards.
    /// </summary>
    public string cardID;
    public PlayerPos cardLocation;
    public bool opponentCard;
    [Header("Card, Close, Buffs, and Debuffs are the only options with their own exit conditions.")]
    public CardElement cardElement;

    public enum CardElement
    {
        Card,
        Close,
        HP,
        Type,
        Weakness,
        Resistance,
        RetreatCost,
        Buffs,
        Debuffs
    }

    /// <summary>
    /// portraitSettings starts with FTUEMatchPointers.oneAndAQuarterScale; landscapeSettings keeps
    /// its default.
    /// </summary>
    public FTUEStackOverlayIndicator()
    {
        portraitSettings.scale = FTUEMatchPointers.oneAndAQuarterScale;
    }

    protected override IEnumerator WaitForAction()
    {
        // Waits for match animations to finish before touching the board.
        while (MatchNetworkParser.PerformingAnimations())
        {
            yield return null;
        }

        // Called once, then again after each waitTenth while ftueCardsSet is false.
        FTUEMatchManager.Instance.BlockOtherCards(cardID, cardLocation, opponent: opponentCard);
        while (!FTUEMatchManager.Instance.ftueCardsSet)
        {
            FTUEMatchManager.Instance.BlockOtherCards(cardID, cardLocation, opponent: opponentCard);
            yield return waitTenth;
        }

        FTUEMatchManager.Instance.focusedCard.FocusBlockDrag(state: true);
        var overlay = MonoSingleton<MatchManager>.instance.stackCardOverlay;
        while (!overlay.isOpen)
        {
            yield return null;
        }

        // Effect buttons stay off during the guidance; only the Close branch turns them back on
        // here.
        overlay.SetEffectButtonStates(state: false);
        // Waits one frame before acting on cardElement.
        yield return null;

        switch (cardElement)
        {
            // Close hides both arrows with -1, lets the player close the overlay, and after it
            // closes waits for indicators to clear before restoring close pausing, effect buttons
            // and menu focus.
            case CardElement.Close:
                FTUEMatchManager.Instance.SetAllowMenuFocus(state: true); ;
                FTUEMatchManager.Instance.SetPauseClose(state: false, focus: true);
                overlay.FocusCloseButton();
                overlay.PointArrowAtHealth(-1);
                overlay.PointArrowAtInfo(-1);

                while (overlay.isOpen)
                {
                    yield return null;
                }

                yield return FTUEMatchManager.Instance.WaitForClearIndicators();
                FTUEMatchManager.Instance.SetPauseClose(state: false, focus: false);
                overlay.SetEffectButtonStates(state: true);
                FTUEMatchManager.Instance.SetAllowMenuFocus(state: false);
                NextState();
                break;
            // Card pauses closing and disables pointers, then advances at once.
            case CardElement.Card:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                FTUEMatchManager.Instance.DisablePointers();
                NextState();
                break;
            // HP and Type use health arrow positions 0 and 1; Weakness, Resistance and RetreatCost
            // use info arrow positions 0, 1 and 2. None of these advance.
            case CardElement.HP:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                overlay.PointArrowAtHealth(0);
                break;
            case CardElement.Type:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                overlay.PointArrowAtHealth(1);
                break;
            case CardElement.Weakness:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                overlay.PointArrowAtInfo(0);
                break;
            case CardElement.Resistance:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                overlay.PointArrowAtInfo(1);
                break;
            case CardElement.RetreatCost:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                overlay.PointArrowAtInfo(2);
                break;
            // Buffs and Debuffs wait until the modal drawer for the current match orientation is
            // open, then until indicators clear, before unpausing closing and advancing.
            case CardElement.Buffs:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                overlay.FocusBuffs();
                var buffDrawer = ManagerSingleton<RainierManager>.instance
                    .GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
                while (buffDrawer.IsClosed)
                {
                    yield return null;
                }

                yield return FTUEMatchManager.Instance.WaitForClearIndicators();
                FTUEMatchManager.Instance.SetPauseClose(state: false);
                NextState();
                break;
            case CardElement.Debuffs:
                FTUEMatchManager.Instance.SetPauseClose(state: true);
                overlay.FocusDebuffs();
                var debuffDrawer = ManagerSingleton<RainierManager>.instance
                    .GetModalBuilderForOrientation(MonoSingleton<MatchManager>.instance.MatchOrientation).Drawer;
                while (debuffDrawer.IsClosed)
                {
                    yield return null;
                }

                yield return FTUEMatchManager.Instance.WaitForClearIndicators();
                FTUEMatchManager.Instance.SetPauseClose(state: false);
                NextState();
                break;
            // Reached only for a value outside the enum, such as a stored number with no member.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
