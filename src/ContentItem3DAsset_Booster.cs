/*
 * Drives the card-pack opening. Load shows the pack graphic and shrinks the card holder.
 * LoadInnerCards builds one card object per granted card and reports once all have loaded or a 20
 * second timeout fires. StepAnimation advances a numbered state machine: state 0 is the intro,
 * state 1 bursts the pack and fans out the cards, and each state n from 1 reveals card n-1 while
 * hiding the previous one. The reward interaction calls StepAnimation and uses its return value to
 * decide whether a step was accepted.
 */
using System.Collections.Generic;
using DG.Tweening;
using RainierClientSDK;
using LANNOLIX.Coroutines;
using UnityEngine;

public class ContentItem3DAsset_Booster : ContentItem3DAsset
{
    [Header("Booster References")]
    public ContentItem3DBoosterEffects effects;
    public Transform cardHolder;

    [Header("Booster Templates")]
    public ContentItem3DAsset_BoosterCard cardTemplate;
    
    [Header("Booster Variables")]
    public Vector3 initialCardPos = Vector3.zero;
    public Vector3 cardPosOffset = Vector3.zero;
    public Vector3 cardHolderPosition = Vector3.zero;
    public float cardsInitialScale = 0.25f;
    public float cardsFinalScale = 1.25f;

    public int currentState { get; private set; }
    /// <summary>
    /// Null whenever the index is outside the list, which covers the intro value -1 and the step
    /// past the last card.
    /// </summary>
    private ContentItem3DAsset_BoosterCard currentCard { get { return currentCardIndex < 0 || currentCardIndex >= cards.Count ? null : cards[currentCardIndex]; } }
    
    private Coroutine timeoutCo;
    
    private int currentCardIndex;
    private System.Action<bool> OnLoadComplete;
    private bool errorLoadingCard;
    private int loadedCardCount;

    private List<ContentItem3DAsset_BoosterCard> cards = new();
    private Vector3 currentCardPos = Vector3.zero;

    #region Initialization

    public override void Load(GrantedItem itemData, System.Action<bool> OnLoadComplete)
    {
        this.itemData = itemData;

        if (graphicsLoader != null)
        {
            (graphicsLoader as ItemGraphicsLoader).Load(itemData.itemData, OnLoadComplete);
        }

        // Starting small lets the state 1 tween grow the holder to cardsFinalScale.
        cardHolder.localScale = Vector3.one * cardsInitialScale;
    }

    public void LoadInnerCards(List<GrantedItem> cardsInfo, System.Action<bool> OnLoadComplete)
    {
        this.OnLoadComplete = OnLoadComplete;

        loadedCardCount = 0;
        cards.Clear();

        foreach (Transform childTrans in cardHolder.transform)
        {
            Destroy(childTrans.gameObject);
        }
        
        // An empty or missing list reports failure straight away instead of waiting for callbacks
        // that would never come.
        if (cardsInfo == null || cardsInfo.Count == 0)
        {
            // This was occurring before, so be sure to load something?
            errorLoadingCard = true;
            OnDoneLoadingAllCards();
            return;
        }
        
        int cardI = 0;
        // After cards loaded, init stuff
        errorLoadingCard = false;
        for (int i = 0; i < cardsInfo.Count; i++)
        {
            GrantedItem itemData = cardsInfo[i];
            cards.Add(CreateCard(itemData, cardI));
            cardI++;
        }

        timeoutCo = AnywhereCoroutine.Instance.@unmanaged.StartCoroutine(CardLoadTimeout());
    }

    private System.Collections.IEnumerator CardLoadTimeout()
    {
        // Sometimes this gets hung up on loading some strange card, this will kick us back out after 20s so theres no issues
        yield return new WaitForSeconds(20);
        
        timeoutCo = null;
        errorLoadingCard = true;
        OnDoneLoadingAllCards();
    }

    private ContentItem3DAsset_BoosterCard CreateCard(GrantedItem itemData, int cardIndex)
    {
        ContentItem3DAsset_BoosterCard card = Instantiate(cardTemplate, cardHolder);
        card.transform.localPosition = initialCardPos;
        card.Init(this, itemData, OnCardLoadComplete);
        card.gameObject.name = $"Booster Card: {cardIndex} {itemData.clientId}";
        return card;
    }
    
    private void OnCardLoadComplete(bool successful)
    {
        if (!successful)
        {
            errorLoadingCard = true;
        }

        loadedCardCount++;
        CheckLoadComplete();
    }
    
    private void CheckLoadComplete()
    {
        // Each card reports once, whether or not it succeeded, so the count reaching the list size
        // means every card has answered.
        if (loadedCardCount >= cards.Count)
        {
            OnDoneLoadingAllCards();
        }
    }
    
    private void OnDoneLoadingAllCards()
    {
        if (timeoutCo != null)
        {
            AnywhereCoroutine.Instance.@unmanaged.StopCoroutine(timeoutCo);
        }
        
        timeoutCo = null;
        // Reports success only if no card failed and the timeout did not fire.
        OnLoadComplete?.Invoke(!errorLoadingCard);
    }

    #endregion

    #region Handling Animation

    public bool StepAnimation(int state)
    {
        currentState = state;
        
        // The animation state machine wants to start a new card, but the last card animation is not yet complete
        bool allowStateUpdate = true;
        
        if (state == 0)
        {
            // Nothing to show for intro state
            currentCardIndex = -1;
            return true;
        }
        else if (state == 1)
        {
            // Shake and burst!
            effects.PlayBoosterEffect();
            
            // Show the cards
            currentCardPos = initialCardPos;
            int i = 0;
            foreach (ContentItem3DAsset_BoosterCard card in cards)
            {
                card.SetPosition(currentCardPos);
                // The first five cards each step by the full offset; later positions add only its
                // z part, so from the sixth card on they share one x and y. With offset (1,0,0.1)
                // from the origin, cards 0 to 5 sit at x 0 to 5 and card 6 sits at x 5, z 0.6.
                Vector3 posToAdd = i < 5 ? cardPosOffset : new Vector3(0f, 0f, cardPosOffset.z );
                currentCardPos += posToAdd;
                ++i;
            }

            // Move the cards
            const float duration = 1.25f;
            cardHolder.DOScale(new Vector3(cardsFinalScale, cardsFinalScale,cardsFinalScale), duration);
            cardHolder.DOLocalMove(cardHolderPosition, duration);
        }

        // Manage current card
        if (currentCard != null)
        {
            allowStateUpdate = !currentCard.isAnimating;
            if (currentCard.isAnimating)
            {
                // If trying to move on while the current card is animating, block the state update if its not the last card so we don't get stuck animating
                if (currentCardIndex >= cards.Count - 1)
                {
                    return false;
                }
                else
                {
                    // Earlier cards are skipped ahead instead; the step still goes on to hide this
                    // card and reveal the next, but it returns false and plays no tap effect.
                    currentCard.FastForward();
                    effects.FastForward();
                }
            }

            currentCard.Hide();
        }

        // Initialize the next card
        currentCardIndex = state - 1;
        if (currentCard != null)
        {
            currentCard.Reveal();
            currentCard.SetPosition(initialCardPos);
        }

        if (allowStateUpdate)
        {
            effects.PlayTapEffect();
        }

        return allowStateUpdate;
    }

    #endregion
}
