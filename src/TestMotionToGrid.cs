/*
 * A test menu that hands a set of 3D cards to a pool of UI movers, one card at a time. DoIt grows
 * the pool when needed, shows exactly as many movers as there are cards, then starts a coroutine
 * that gives card i to mover i with a pause after each. PutAllCardsBack sends testCards back to
 * their previous movers and hides the whole pool. The menu lifecycle overrides only call the base
 * class.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestMotionToGrid : BattleMenu
{
    [SerializeField]
    private float time = 1f;

    [SerializeField]
    private bool fixedTotalTime = true;

    [SerializeField]
    private Transform contentParent;

    [SerializeField]
    private CardUIMover moverPrefab;

    [SerializeField]
    private PlayerCardOwner cardOwner;

    private List<CardMover> movers = new List<CardMover>();

    private Card3D[] testCards;

    private void DoIt(Card3D[] cards)
    {
        // Creates only the movers that are missing; movers left over from earlier calls are
        // reused.
        for (int i = movers.Count; i < cards.Length; i++)
        {
            CardUIMover newMover = Object.Instantiate(moverPrefab, contentParent);
            newMover.Setup();
            movers.Add(newMover);
        }

        int c = 0;
        for (; c < cards.Length; c++)
        {
            movers[c].gameObject.SetActive(true);
        }
        for (; c < movers.Count; c++)
        {
            movers[c].gameObject.SetActive(false);
        }

        StartCoroutine(MoveActiveCards(cards));
    }

    IEnumerator MoveActiveCards(Card3D[] cards)
    {
        // Pause between cards. With fixedTotalTime the whole sequence lasts about time: time = 1
        // with 4 cards gives 0.25 s per card. Otherwise every card waits time / 10, however many
        // cards there are.
        float totalTime = fixedTotalTime ? time / cards.Length : time / 10;
        // A single WaitForSeconds instance is reused for every step.
        WaitForSeconds waiter = new WaitForSeconds(totalTime);
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i].positioner.SetMover(movers[i]);
            yield return waiter;
        }
    }

    private void PutAllCardsBack()
    {
        foreach (var card in testCards)
        {
            card.positioner.GoToPreviousMover(false);
        }

        foreach (var mover in movers)
        {
            mover.gameObject.SetActive(false);
        }
    }

    protected override void OnOpen(BattleMenu PreviousMenu)
    {
        base.OnOpen(PreviousMenu);
    }

    public override void OnReturn(BattleMenu PreviousMenu)
    {
        base.OnReturn(PreviousMenu);
    }

    public override void OnClose(BattleMenu NextMenu)
    {
        base.OnClose(NextMenu);
    }

    public override void OnLeave(BattleMenu NextMenu)
    {
        base.OnLeave(NextMenu);
    }
}
