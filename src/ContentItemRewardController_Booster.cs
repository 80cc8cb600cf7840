/*
 * Booster pack reward that, besides the base flow, holds the cards inside the pack and loads them
 * into the 3D booster once the pack asset arrives, then hands control to
 * ContentItemBoosterInteraction. UpdateAnimState shows one card at a time: it swaps the pack
 * counter for that card's title and dusting panel and, from the second card on, also plays the
 * collection effect. Both running coroutines are tracked, so a new card or a fresh Init stops the
 * previous ones first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Extensions;
using UnityEngine;

public class ContentItemRewardController_Booster : ContentItemRewardController
{
    public class BoosterInitData
    {
        public List<GrantedItem> cardsData;
        public int boostersMade;
        public int totalBoosters;
    }
    [SerializeField] private ContentItemBoosterInteraction interaction;
    [SerializeField] private GameObject packCountHolder;
    [SerializeField] private GameObject cardUIHolder;

    public int numberOfCards
    {
        get
        {
            return cardsData?.Count ?? 0;
        }
    }

    private ContentItem3DAsset_Booster booster3D;
    private List<GrantedItem> cardsData;
    private Coroutine cardAnimation;
    private Coroutine revealAnimation;
    private ContentItemGrantingEffects effects;

    public void Init(ContentItemGrantingEffects effects, GrantedItem contentItem, BoosterInitData boosterData, ContentItemRenderRig renderRig, Action OnRewardComplete, Transform vfxStationaryHolder)
    {
        this.effects = effects;
        // Set before base.Init, which may start the 3D load whose callback passes cardsData to
        // LoadInnerCards.
        cardsData = boosterData.cardsData;
        StopAnimations();
        base.Init(contentItem, renderRig, OnRewardComplete, vfxStationaryHolder);
        packCountHolder.SetActive(true);
        cardUIHolder.SetActive(false);
        // Formats totalBoosters - boostersMade + 1: with 5 total and 2 made, the footer argument
        // is 4.
        ui.SetFooter("shop_packs_left", new object[] { boosterData.totalBoosters - boosterData.boostersMade + 1 });
    }

    private void StopAnimations()
    {
        if(cardAnimation != null)
        {
            StopCoroutine(cardAnimation);
            cardAnimation = null;
        }

        if(revealAnimation != null)
        {
            StopCoroutine(revealAnimation);
            revealAnimation = null;
        }
    }

    protected override void OnLoadComplete3D(bool successful, ContentItem3DAsset spawnedAsset)
    {
        base.OnLoadComplete3D(successful, spawnedAsset);
        booster3D = (ContentItem3DAsset_Booster)spawnedAsset;
        booster3D.LoadInnerCards(cardsData, OnFinishedLoadingPacks);
    }

    private void OnFinishedLoadingPacks(bool successful)
    {
        interaction.Init(this, booster3D);
    }

    public void UpdateAnimState(int newState)
    {
        // newState is one-based, so 1 shows cardsData[0], and 0 or values past the list are
        // ignored. For a 5-card pack, newState 3 shows index 2 and, because that index is above 0,
        // schedules the collection effect 0.35 s later.
        int index = newState - 1;

        if (index >= 0 && index < cardsData.Count)
        {
            StopAnimations();
            ui.dustingUI.CancelReveal();
            cardAnimation = StartCoroutine(UpdateCardGraphics(cardsData[index]));
            if(index > 0)
            {
                revealAnimation = StartCoroutine(TriggerCollectionEffect());
            }
        }
    }

    IEnumerator TriggerCollectionEffect()
    {
        yield return new WaitForSeconds(0.35f);
        effects.PlayCollection();
    }

    /// <summary>
    /// Fades the UI out, waits 0.6 s, and switches from the pack counter to the card panel with the
    /// new card's data, then fades back in. Clearing cardAnimation at the end tells StopAnimations
    /// that nothing is running.
    /// </summary>
    private IEnumerator UpdateCardGraphics(GrantedItem newCard)
    {
        yield return sequenceAnim.AnimateUI(false);

        yield return new WaitForSeconds(0.6f);

        packCountHolder.SetActive(false);
        cardUIHolder.SetActive(true);
        ui.dustingUI.SetDusting(newCard.uiData);
        ui.SetTitle(newCard);

        yield return sequenceAnim.AnimateUI(true);
        cardAnimation = null;
    }
}
