/*
 * One card inside the opened pack. Init looks up its database row and starts the card graphic
 * load. Reveal and Hide drive the Animator's Step trigger on timers and keep isAnimating true for
 * a fixed window, so the pack controller knows when a step may proceed.
 */
using System;
using CardDatabase.DataAccess;
using DG.Tweening;
using RainierClientSDK;
using UnityEngine;

public class ContentItem3DAsset_BoosterCard : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private CardBasic cardGraphic;
    [SerializeField] private Animator anim;

    private ContentItem3DAsset_Booster controller;
    
    public bool isAnimating { get; private set; }
    private GrantedItem grantedItem;
    public CardDataRow cardData { get; private set; }

    public void Init(ContentItem3DAsset_Booster controller, GrantedItem itemData, Action<bool> onLoadComplete)
    {
        grantedItem = itemData;
        this.controller = controller;
        cardData = ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(itemData.clientId);

        cardGraphic.Init(itemData.clientId, -1, onLoadComplete);
    }

    #region Animation Management

    public void Reveal()
    {
        // The card is busy for 1.5 s; the Step trigger fires at 0.5 s and the rarity burst at 1 s.
        StartAnimating(1.5f);
        Invoke(nameof(TriggerStepAnim), 0.5f);
        Invoke(nameof(PlayRarityEffect), 1f);
    }

    public void Hide()
    {
        // Cancelling the pending burst stops a card skipped before 1 s from flashing its rarity
        // after it is hidden.
        CancelInvoke(nameof(PlayRarityEffect));
        StartAnimating(2f);
        TriggerStepAnim();
        // This only deactivates the object after 4 s; it stays under the card holder until the
        // next LoadInnerCards destroys the holder's children.
        Invoke(nameof(Destroy), 4f);
    }

    private void PlayRarityEffect()
    {
        if (controller && controller.effects && cardData != null)
        {
            this.controller.effects.PlayRarityEffect(cardData.Rarity.ClientSortOrder);
        }
    }

    private void StartAnimating(float duration)
    {
        isAnimating = true;
        CancelInvoke(nameof(ResetIsAnimating));
        Invoke(nameof(ResetIsAnimating), duration);
    }

    private void ResetIsAnimating()
    {
        CancelInvoke(nameof(ResetIsAnimating));
        isAnimating = false;
    }

    public void FastForward()
    {
        anim.speed = 4;
        anim.SetTrigger("Skip");
    }

    private void TriggerStepAnim()
    {
        anim.SetTrigger("Step");
    }

    private void Destroy()
    {
        gameObject.SetActive(false);
    }

    public void SetPosition(Vector3 newPos)
    {
        transform.DOLocalMove(newPos, 1);
    }

    #endregion
}
