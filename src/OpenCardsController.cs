/*
 * Runs a pack-reveal sequence. Open stores the pack's card queue, copies its IDs and resets the
 * reveal state, and each OpenNextCard call then moves one step forward, with a time gate between
 * steps. The first call opens the pack, later calls step through cards until one remains, the next
 * call reveals that last card, and the call after that passes all IDs to the results screen. With
 * the all-packs toggle on, any call goes straight to the results.
 */
using System.Collections;
using System.Collections.Generic;
using Rainier;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LANNOLIX.Commands;

public class OpenCardsController : HUBScreenController
{
    public class PackData
    {
        public Queue<string> cards = new Queue<string>();
    }
    
    [Header("Global References")]
    public OpenCardsResultsController nextScreen;
    
    [Header("Local References")]
    public Toggle allPacksToggle;
    public TextMeshProUGUI packCountTxt;
    public OpenCardsView view;
    
    private PackData data;
    private bool packOpened;
    private bool rareRevealed;
    /// <summary>
    /// Counts down from the pack size to 1; the last card is shown by the reveal step, not by
    /// NextCard.
    /// </summary>
    private int cardsLeft;
    private float nextOpenTime;
    private List<string> cardIds = new List<string>();
    
    protected override bool _showTopHud => false;
    protected override bool _showBottomHud => false;
    private bool openAllPacks => allPacksToggle.isOn;
    
    public override void Activate()
    {
        base.Activate();
        view.Reset();
    }
    
    public void Open(PackData data)
    {
        this.data = data;
        SetPackCount(1, 1);
        // The IDs are copied before the queue is handed to the view, so the results screen gets
        // every ID even if the view dequeues from data.cards.
        cardIds = new List<string>(data.cards.ToArray());
        view.Init(data.cards);
        cardsLeft = data.cards.Count;
        packOpened = false;
        rareRevealed = false;
    }

    private void SetPackCount(int current, int total)
    {
        packCountTxt.text = $"({current}/{total})";
    }

    public void OpenNextCard()
    {
        if(openAllPacks)
        {
            FinishOpeningCards();
            return;
        }

        if(!packOpened)
        {
            packOpened = true;
            view.OpenPack();
            // Taps within 2 seconds of opening are ignored; later steps wait 0.5 seconds per card
            // and 1.2 seconds after the reveal.
            nextOpenTime = Time.time + 2f;
            return;
        }

        if(Time.time < nextOpenTime)
        {
            return;
        }

        if(cardsLeft > 1)
        {
            view.NextCard();
            --cardsLeft;
            nextOpenTime = Time.time + 0.5f;
        }
        else if(!rareRevealed)
        {
            rareRevealed = true;
            view.RevealCard();
            nextOpenTime = Time.time + 1.2f;
        }
        else
        {
            FinishOpeningCards();
        }
    }

    private void FinishOpeningCards()
    {
        nextScreen.Open(cardIds);
    }
}
