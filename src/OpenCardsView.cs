/*
 * Presents an opened card pack. Init spawns one card per ID into a queue, puts the last ID in the
 * rare-card holder, and resets the animators. OpenPack plays the pack animation with one second of
 * particle emission, NextCard flies the front card away and destroys it, and RevealCard turns the
 * rare card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class OpenCardsView : MonoBehaviour
{
    public Animator packAnim;

    public Animator bottomAnim;

    public Animator rareCardAnim;

    public Transform cardsHolder;

    public Transform rareCardHolder;

    public ParticleSystem[] packEffects;

    private Queue<CardBasic> cards = new Queue<CardBasic>();

    private Coroutine packAnimationCo;

    public void Init(Queue<string> data)
    {
        DestroyAllCards();

        // The counter starts at 1, so only the final ID meets i >= data.Count and becomes the rare
        // card. With three IDs, the first two go to cardsHolder.
        int i = 0;
        foreach (var key in data)
        {
            i++;
            CreateCard(key, i >= data.Count);
        }

        Reset();
    }

    private void CreateCard(string cardId, bool rareCard = false)
    {
        CardBasic newCard = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCardBasic();
        newCard.transform.SetParent(rareCard ? rareCardHolder : cardsHolder, false);
        // Depth grows with the cards already queued, so the third card sits at 2 × cardDepth. For
        // the rare card the holder takes that offset and the card sits at its origin.
        var pos = new Vector3(0, 0, Card3D.cardDepth * cards.Count);
        if (rareCard)
        {
            rareCardHolder.transform.localPosition = pos;
            newCard.transform.localPosition = Vector3.zero;
        }
        else
        {
            newCard.transform.localPosition = pos;
        }
        
        // Every card takes cardsHolder's layer, the rare one included.
        newCard.Init(cardId, cardsHolder.gameObject.layer);
        cards.Enqueue(newCard);
    }

    private void SetPackEffects(bool on)
    {
        foreach (var packEffect in packEffects)
        {
            ParticleSystem.EmissionModule emission = packEffect.emission;
            emission.enabled = on;
        }
    }

    private void DestroyAllCards()
    {
        foreach (var card in cards)
        {
            if (card != null) ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard(card);
        }

        cards.Clear();
    }

    public void Reset()
    {
        bottomAnim.SetBool("Showing", true);
        packAnim.SetTrigger("Reset");
        rareCardAnim.SetTrigger("Reset");

        SetPackEffects(false);
        // Emission is already off, and stopping the coroutine keeps a pending one from acting
        // later.
        if (packAnimationCo != null) StopCoroutine(packAnimationCo);
    }

    public void OpenPack()
    {
        bottomAnim.SetBool("Showing", false);
        packAnim.SetTrigger("Open");
        packAnimationCo = StartCoroutine(AnimatePackEffects());
    }

    IEnumerator AnimatePackEffects()
    {
        SetPackEffects(true);
        yield return new WaitForSeconds(1);
        SetPackEffects(false);
    }

    public void NextCard()
    {
        CardBasic card = cards.Dequeue();
        // Dequeue throws on an empty queue, so callers must not call NextCard more times than
        // there are cards. A dequeued card drops 20 units over 0.8 s and is then destroyed, and
        // DestroyAllCards no longer sees it.
        card.transform.DOLocalMove(new Vector3(0, -20, 0), 0.8f).SetEase(Ease.InQuad).onComplete = () =>
        {
            Destroy(card.gameObject);
        };
    }

    public void RevealCard()
    {
        rareCardAnim.SetTrigger("Turn");
    }
}
