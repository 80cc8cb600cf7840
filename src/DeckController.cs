using MatchLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;


public class DeckController : CardSetOwner, IShuffleable, IRequiresInsertPreparation, IRequiresRemovalPreparation, IPrivateCardProvider, IReorderableCardHolder
{
    private static readonly int deckTopIndex  = 0;
    
    [Header("References")]
    private GameObject shuffleEffect;

    [Header("Deck Lift Helpers")]
    [SerializeField]
    [_Rainier.Scripts.Decorators.RequiredDecorator("Required to handle deck animations")]
    private DeckStackLifter stackLifter;
    [SerializeField]
    private bool testLift = false;

    [Header("Deck Count In Variables")]
    public float initialSpeed = 0.2f;
    public float speedIncreaseBetweenCards = 0.01f;

    [Header("Press/Unpress Variables")]
    [SerializeField] private float pressScaleYAmt = 0.75f;

    [SerializeField] private int numToTestLift = 3;

    private Vector3 initScale = Vector3.zero;

    private List<Card3D> ownedCards = new List<Card3D>();
    private Dictionary<int, Card3D> preparedRemovedCards = new Dictionary<int, Card3D>();

    private bool hasAnimatedIn        = false;
    //Used to know whether the deck can be shuffled
    public  bool canInteract          => hasAnimatedIn;
    private Coroutine pressedAnim     = null;

    //The number of cards physically in your deck.
    private int deckCount = 0;

    public  int NumRemovedCards { get; private set; }

    private string debugEntityId = "";
    private int maxCardCount = 60;

    private MatchLogic.BoardPos deckPos;

    private bool awaitingInsertion = false;

    private int expectedInsertCount        = 0;
    private int talliedInsertCount         = 0;
    private bool haveInsertedCardsCompletedMotion = false;
    private bool hasStackLiftPeakBeenReached      = false;

    private bool awaitingRemoval = false;

    private bool awaitingReorder = false;

    private StringBuilder issueBuilder = new StringBuilder();

    protected override void Awake()
    {
        base.Awake();
        initScale = transform.localScale;
    }

    public override void Init(PlayerController controller)
    {
        base.Init(controller);
        this.deckCount = 0;
        this.deckPos = Board.GetBoardPos(PlayerPos.DECK, playerID);
    }
    
    //Takes the cards from your set and spawns them on top of the deck
    public IEnumerator AnimateIn()
    {
        if (!hasAnimatedIn)
        {
            UpdateCounter(0);

            yield return new WaitForSeconds(0.5f);

            hasAnimatedIn = true;
            deckCount     = 0;

            for (int i = 0; i < maxCardCount; i++)
            {
                Card3D spawnedCard  = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCard3D();

                spawnedCard.playerID = playerID;
                spawnedCard.view.SetupFullCardBack(playerID);
                
                spawnedCard.SetOwnership(this, false);
                spawnedCard.SetData(playerID, "PRIVATE", null);
            }
        }
    }

    public void SpawnDeckImmediate()
    {
        if (hasAnimatedIn)
        {
            return;
        }

        hasAnimatedIn = true;
        deckCount     = 0;

        for (int i = 0; i < maxCardCount; i++)
        {
            Card3D newCard3D  = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCard3D();

            newCard3D.playerID = this.playerID;
            newCard3D.view.SetupFullCardBack(playerID);
            
            newCard3D.SetOwnership(this, false);
            newCard3D.SetData(playerID, "PRIVATE", null);
            
            baseSlotMover.ForceMovedCardIntoPosition( newCard3D.positioner );
        }
    }

    public override IEnumerable<Card3D> GetOwnedCards()
    {
        return ownedCards;
    }

    public Card3D GetPrivateCardAtIndex(int deckIndex)
    {
        if (preparedRemovedCards.ContainsKey(deckIndex))
        {
            return preparedRemovedCards[deckIndex];
        }
        return ownedCards[ deckIndex ];
    }

    public Card3D GetFirstPrivateCard()
    {
        return ownedCards.FirstOrDefault((Card3D card) => { return card.cardInfo == null; });
    }

    protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
    {
        base.AddGainedCardToLocalRegistry(data, gainedFromDrop);

        if( data.insertionIndex < 0)
        {
            ownedCards.Insert(0, data.card);
            data.card.positioner.SetCardOrder(ownedCards.Count - 1);
        }
        else
        {
            ownedCards[data.insertionIndex] = data.card;
            data.card.positioner.SetCardOrder(ownedCards.Count - data.insertionIndex);
        }
    }

    protected override void ModifyGainedCard3D(Card3D card)
    {
        base.ModifyGainedCard3D(card);

        card.view.ClearHighlights( HighlightView.HighlightState.OFF );
        card.view.ToggleCollider(false);
    }

    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop)
    {
        base.ProcessCardGainedResult(data, gainedFromDrop);
        ++this.deckCount;
    }

    public override void AfterGainOwnershipMoverAssignment(OwnerData data)
    {
        base.AfterGainOwnershipMoverAssignment(data);

        if (awaitingInsertion)
        {
            data.card.positioner.QueueAnimation(new CardAnimEventTrigger(TallyCompletedCardMotion) );
        }
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data)
    {
        base.RemoveCardFromLocalRegistry(data);

        ownedCards.Remove(data.card);
        KeyValuePair<int, Card3D> foundPair = preparedRemovedCards.FirstOrDefault((KeyValuePair<int, Card3D> mapping) => { return (mapping.Value == data.card); });
        if (foundPair.Value != null)
        {
            preparedRemovedCards.Remove(foundPair.Key);
        }
    }

    protected override void ModifyRemovedCard3D(OwnerData data)
    {
        base.ModifyRemovedCard3D(data);

        data.card.view.ToggleCollider(true);
        data.card.view.ToggleRenderer(true);
    }

    protected override void ProcessCardRemovalResult(OwnerData data, bool droppingCard)
    {
        base.ProcessCardRemovalResult(data, droppingCard);
        --this.deckCount;
    }

    public IEnumerator Shuffle(List<int> excludedIndices, bool shuffleBeforeMovement, Action onShuffleComplete)
    {
#if UNITY_EDITOR
        List<int> indicesToLog = null;
        if(MonoSingleton<MatchManager>.instance != null)
        {
            indicesToLog = new List<int>();
            foreach(int index in excludedIndices)
            {
                //hack to determine pos, won't work if prophecy excludes a nonBase card
                MatchLogic.BoardPos pos = this.playerID == PlayerID.PLAYER ? MatchLogic.BoardPos.PLAYER_BASE : MatchLogic.BoardPos.OPPONENT_BASE;
                MonoSingleton<MatchManager>.instance.ResolveCardAt(pos, index, out Card3D card);
                if( card != null)
                {
                    debugEntityId = card.entityID;
                    indicesToLog.Add(index);
                }
            }
        }
#endif 
        MatchAudioCollection.instance?.Play(
            UnityEngine.Random.Range(0, 100) > 49 ?
            MatchAudioCollection.instance?.shuffleAudio1 :
            MatchAudioCollection.instance?.shuffleAudio2);

        if (hasAnimatedIn)
        {
            //spawn effect
            CardParticleGraphicLoader loader = ManagerSingleton<FXManager>.instance.SpawnDeckEffect();
            loader.StartLoad(playerID == PlayerID.PLAYER ?  NetworkMatchController.playerCardBackName :  NetworkMatchController.opponentCardBackName, null, null, true);
            loader.transform.SetParent(transform);
            loader.transform.localPosition = Vector3.zero;

            yield return new WaitForSeconds(1f);
        }
        else
        {
            yield return AnimateIn();
        }

        onShuffleComplete?.Invoke();

        
    }
    
    public void ShuffleImmediate(List<int> excludedIndices, bool shuffleBeforeMovement)
    {
        if (hasAnimatedIn)
        {
            //spawn effect
            CardParticleGraphicLoader loader = ManagerSingleton<FXManager>.instance.SpawnDeckEffect();
            loader.StartLoad(playerID == PlayerID.PLAYER ?  NetworkMatchController.playerCardBackName :  NetworkMatchController.opponentCardBackName, null, null, true);
            loader.transform.SetParent(transform);
            loader.transform.localPosition = Vector3.zero;
            if (shuffleEffect != null) { shuffleEffect.SetActive(true); } //actives and 'deactives' this game obj (so the particle effect activates)
        }
        else
        {
            SpawnDeckImmediate();
        }
    }

    public Func<bool> ReorderCards(List<CardReorderInfo> reorderedCards)
    {
        int largestFromIndex = int.MaxValue;
        int largestToIndex = int.MaxValue;

        List<KeyValuePair<int, string>> reordersTreatedAsInsert = new  List<KeyValuePair<int, string>>();
        foreach( var reorderEvent in reorderedCards)
        {
            if (MonoSingleton<MatchManager>.instance.IsCardRegistered(reorderEvent.EntityID))
            {
                reordersTreatedAsInsert.Add( new KeyValuePair<int, string>(reorderEvent.ToIndex, reorderEvent.EntityID));
            }
            else
            {
                reorderEvent.ControlledCard = ownedCards[reorderEvent.FromIndex];
                largestFromIndex = Mathf.Min( largestFromIndex, reorderEvent.FromIndex);
                largestToIndex   = Mathf.Min( largestToIndex, reorderEvent.ToIndex);
            }
        }

        if( reordersTreatedAsInsert.Count > 0)
        {
            return ProcessReorderedCardsAsInserted(reordersTreatedAsInsert);
        }

        bool grablFromTop = largestFromIndex  == deckTopIndex;
        bool releaseFromTop = largestToIndex == deckTopIndex;

        List<Card3D> cardsToLift = null;
        if (grablFromTop && !releaseFromTop)
        {
            cardsToLift = ownedCards.GetRange(deckTopIndex, largestToIndex + 1);
        }
        else if(!grablFromTop)
        {
            cardsToLift = ownedCards.GetRange(deckTopIndex, largestFromIndex);
        }

        foreach (var reorderEvent in reorderedCards)
        {
            ownedCards.Remove(reorderEvent.ControlledCard);
        }

        reorderedCards.Sort( (CardReorderInfo lhs, CardReorderInfo rhs) => {return lhs.ToIndex.CompareTo(rhs.ToIndex);} );
        foreach ( var reorderEvent in reorderedCards )
        {
            ownedCards.Insert(reorderEvent.ToIndex, reorderEvent.ControlledCard);
        }

        { //Scope for ints
            int numOwnedCards = ownedCards.Count;
            for (int ownedIndex = 0; ownedIndex < numOwnedCards; ++ownedIndex)
            {
                ownedCards[ownedIndex].positioner.SetCardOrder(numOwnedCards - ownedIndex - 1);
            }
        }

        if (grablFromTop)
        {
            if( releaseFromTop)
            {
                return ProcessReorder_TopToTop(reorderedCards);
            }

            return ProcessReorder_TopToBottom(reorderedCards, cardsToLift);
        }

        if( releaseFromTop)
        {
            return ProcessReorder_MidBottomToTop(reorderedCards, cardsToLift);
        }

        return ProcessReorder_BottomToBottom(reorderedCards, cardsToLift);
    }

    private void MarkReorderComplete(CardPositioner unused) //Tolerate both signatures
    {
        awaitingReorder = false;
    }
    
    private void MarkReorderComplete()  //Tolerate both signatures
    {
        awaitingReorder = false;
    }

    private bool IsReorderInProgress()
    {
        return awaitingReorder;
    }

    private void QueueReorderMotionSequence(CardPositioner positioner,  bool forceLastMoverToDeck)
    {
        positioner.ClearHistory();
        if( forceLastMoverToDeck)
        {
            positioner.ForceOverrideLastMoverType( baseSlotMover.Type );
        }
        positioner.SetMover( baseSlotMover );
    }
    
    private void ReturnStackCardEvent(CardPositioner positioner)
    {
        stackLifter.ReturnStack();
    }

    private Func<bool> ProcessReorder_TopToTop(List<CardReorderInfo> reorderedCards) 
    {
        awaitingReorder = true;

        foreach (var reorderEvent in reorderedCards)
        {
            CardPositioner controlledCardPositioner = reorderEvent.ControlledCard.positioner;
            QueueReorderMotionSequence( controlledCardPositioner, false);
        }

        reorderedCards[reorderedCards.Count - 1].ControlledCard.positioner.QueueAnimation( new CardAnimEventTrigger(MarkReorderComplete) );

        return IsReorderInProgress;
    }

    private Func<bool> ProcessReorder_TopToBottom(List<CardReorderInfo> reorderedCards, List<Card3D> cardsToLift)
    {
        awaitingReorder = true;

        void OnStackLiftPeak()
        {   
            //Queue motion for as long as we are over the deck
            foreach (var reorderEvent in reorderedCards)
            {
                CardPositioner controlledCardPositioner = reorderEvent.ControlledCard.positioner;
                QueueReorderMotionSequence( controlledCardPositioner, true);

                stackLifter.RemoveLiftedCard(reorderEvent.ControlledCard);
            }

            reorderedCards[reorderedCards.Count - 1].ControlledCard.positioner.QueueAnimation(
                new CardAnimEventTrigger(ReturnStackCardEvent)
            );
        }

        stackLifter.LiftStack(cardsToLift, OnStackLiftPeak, MarkReorderComplete);

        return IsReorderInProgress;
    }

    private Func<bool> ProcessReorder_MidBottomToTop(List<CardReorderInfo> reorderedCards, List<Card3D> cardsToLift)
    {
        awaitingReorder = true;
        reorderCardMotionInProgress = true;
        reorderStackMotionInProgress = true;

        void OnStackLiftPeakCompleted()
        {   //Queue motion for as long as we are over the deck
            foreach (var reorderEvent in reorderedCards)
            {
                CardPositioner controlledCardPositioner = reorderEvent.ControlledCard.positioner;
                QueueReorderMotionSequence( controlledCardPositioner, false);
            }

            reorderedCards[reorderedCards.Count - 1].ControlledCard.positioner.QueueAnimation(
                new CardAnimEventTrigger(MarkReorderCardMotionFinished)
            );

            stackLifter.ReturnStack();
        }

        stackLifter.LiftStack(cardsToLift, OnStackLiftPeakCompleted, MarkReorderStackReturnComplete );

        return IsReorderInProgress;
    }

    private Func<bool> ProcessReorder_BottomToBottom(List<CardReorderInfo> reorderedCards, List<Card3D> cardsToLift)
    {
        awaitingReorder = true;

        void OnStackLiftPeak()
        {   
            //Queue motion for as long as we are over the deck
            foreach (var reorderEvent in reorderedCards)
            {
                CardPositioner controlledCardPositioner = reorderEvent.ControlledCard.positioner;
                QueueReorderMotionSequence( controlledCardPositioner, false);
            }

            reorderedCards[reorderedCards.Count - 1].ControlledCard.positioner.QueueAnimation(
                new CardAnimEventTrigger(ReturnStackCardEvent)
            );
        }

        stackLifter.LiftStack(cardsToLift, OnStackLiftPeak, MarkReorderComplete);

        return IsReorderInProgress;
    }

    private Func<bool> ProcessReorderedCardsAsInserted(List<KeyValuePair<int, string>> reordersTreatedAsInsert)
    {
        var preparedInsertionFunc = PrepareForInsertion(reordersTreatedAsInsert);

        foreach(var reorderInsert in reordersTreatedAsInsert)
        {
            Card3D newCard3D = MonoSingleton<MatchManager>.instance.GetCard(reorderInsert.Value, 0, -1);
            newCard3D.SetOwnership(this, false, false, false, false, reorderInsert.Key  );
        }

        return preparedInsertionFunc;
    }

    bool reorderCardMotionInProgress    = false;
    bool reorderStackMotionInProgress   = false;
    private void MarkReorderCardMotionFinished(CardPositioner unused)
    {
        reorderCardMotionInProgress = false;
        if (!reorderStackMotionInProgress)
        {
            MarkReorderComplete();
        }
    }

    private void MarkReorderStackReturnComplete()
    {
        reorderStackMotionInProgress = false;
        if (!reorderCardMotionInProgress)
        {
            MarkReorderComplete();
        }
    }

    public Func<bool> PrepareForInsertion(List<KeyValuePair<int , string>> insertIndices)
    {

        GetStackLiftPrepInfo(insertIndices,  out int numCards, out int lowIndex);

        if (lowIndex == deckTopIndex)
        {
            for (int i = 0; i < numCards; i++)
            {
                ownedCards.Insert(0, null);
            }
            return null;
        }

        for (int i = 0; i < numCards; ++i)
        {
            ownedCards.Insert(lowIndex + i, null);
        }

        awaitingInsertion               = true;
        expectedInsertCount             = numCards;
        haveInsertedCardsCompletedMotion = false;
        var cardsToLift = ownedCards.GetRange(deckTopIndex, lowIndex);
        

#if UNITY_EDITOR
        if (testLift)
        {
            cardsToLift.Clear();
            var lowerBound = Math.Max(0, ownedCards.Count-1 - numToTestLift);
            cardsToLift = ownedCards.GetRange(lowerBound, numToTestLift);
        }
#endif

        stackLifter.LiftStack(cardsToLift, OnStackLiftPeak, OnStackLiftReturn );

        foreach(var cardToLift in cardsToLift)
        {
            cardToLift.positioner.SetCardOrder(cardToLift.positioner.CardOrder + numCards);
        }

        return IsInsertionInProgress;

        void OnStackLiftPeak()
        {
            hasStackLiftPeakBeenReached = true;
            if(haveInsertedCardsCompletedMotion)
            {
                stackLifter.ReturnStack();
            }
        }

        void OnStackLiftReturn()
        {
            awaitingInsertion = false;
            haveInsertedCardsCompletedMotion = false;
            hasStackLiftPeakBeenReached = false;
            expectedInsertCount = 0;
            talliedInsertCount  = 0;
        }
    }

    public bool ValidateCompletedInsertion(out string issueNotes)
    {
        issueBuilder.Clear();
        bool foundEmptySlot = false;
        for (int ownedIndex = 0; ownedIndex < ownedCards.Count; ++ownedIndex)
        {
            if (!ownedCards[ownedIndex])
            {
                foundEmptySlot = true;
                issueBuilder.AppendLine(string.Format("Deck: null@{0}", ownedIndex));
            }
        }

        issueNotes = issueBuilder.ToString();
        return !foundEmptySlot;
    }

    //Scope: need to tolerate an empty indices list
    private void GetStackLiftPrepInfo(List<KeyValuePair<int, string>> insertionIndices, out int numCards, out int lowIndex)
    {
        numCards = insertionIndices.Count;
        if (numCards == 0)
        {
            lowIndex = 0;
            return;
        }

        lowIndex = insertionIndices.Min((KeyValuePair<int ,string> group) => { return group.Key;});
    }

    private bool IsInsertionInProgress()
    {
        return awaitingInsertion || !stackLifter.IsIdle();
    }

    private void TallyCompletedCardMotion(CardPositioner unused) //This passed in positioner is just to show how the card's motion can be routed here.
    {
        ++talliedInsertCount;
        if (talliedInsertCount == expectedInsertCount)
        {
            haveInsertedCardsCompletedMotion = true;
            if (hasStackLiftPeakBeenReached)
            {
                stackLifter.ReturnStack();
            }
        }
    }

    public Func<bool> PrepareForRemoval(List<KeyValuePair<int , string>> removalIndexes)
    {
        if( AreAllCardsAlreadyRemoved(removalIndexes) ) //Public registry has data that is already updated
        {
            return null;
        }

        preparedRemovedCards.Clear();
        foreach (KeyValuePair<int, string> removalPair in removalIndexes)
        {
            if (IsCardPrivateOrOwnedBy<DeckController>(removalPair.Value))
            {
                //Actually relase the card on removal command
                preparedRemovedCards.Add(removalPair.Key, ownedCards[removalPair.Key]);
            }
        }

        if( AreRemovalIndicesContiguous(removalIndexes) )
        {
            GetStackLiftPrepInfo(removalIndexes, out int numCards, out int highIndex);
            numCards = Mathf.Min(numCards, preparedRemovedCards.Count);
            NumRemovedCards = numCards;

            if ( highIndex == deckTopIndex)
            {
                return null;
            }

            //This mechanism requires lift height is adjusted to decouple how many cards are removed from the displacement required.
            List<Card3D> cardsToLift = ownedCards.GetRange(0, highIndex);

            stackLifter.LiftStack(cardsToLift, stackLifter.ReturnStack, MarkRemovalStackLiftCompleted );

            for (int i = deckTopIndex; i < highIndex; ++i)
            {
                var positioner = ownedCards[i].positioner;
                positioner.SetCardOrder( positioner.CardOrder - numCards );
            }

            return IsRemovalInProgress;
        }
        else
        { //We can't lift the stack all to gether, instead we need to individually lift only the cards under the removed cards
            int prevCardCount = removalIndexes.Count;
            for (int preCardIndex = deckTopIndex; preCardIndex < removalIndexes[0].Key; ++preCardIndex)
            {
                var positioner = ownedCards[preCardIndex].positioner;
                positioner.SetCardOrder(positioner.CardOrder - prevCardCount);
            }
            --prevCardCount;

            //Lift stuff between the cards being removed
            for (int removalIndex = 0; removalIndex < removalIndexes.Count-1; ++removalIndex)
            {
                int lowIndex  = removalIndexes[removalIndex].Key + 1;
                int highIndex = removalIndexes[removalIndex + 1].Key - 1;

                for (int innerBox = lowIndex; innerBox <= highIndex; ++innerBox)
                {
                    var belowCard = ownedCards[innerBox];
                    var positioner = belowCard.positioner;
                    positioner.SetCardOrder(positioner.CardOrder - prevCardCount);
                }
                --prevCardCount;
            }
        }
        return null;
    }

    bool AreRemovedCardsStillAnimating()
    {
        return preparedRemovedCards.Any((KeyValuePair <int, Card3D> card) => { return card.Value.positioner.isAnimating; });
    }

    public bool ValidateCompletedRemoval(out string issueNotes)
    {
        issueBuilder.Clear();
        if ( preparedRemovedCards.Any())
        {
            issueBuilder.AppendLine(string.Format("prepRmv count: {0}.", preparedRemovedCards.Count));

            foreach (var cardPair in preparedRemovedCards)
            {
                issueBuilder.AppendLine(string.Format("{0} : {1}", cardPair.Key, cardPair.Value.name));
            }

            issueNotes = issueBuilder.ToString();
            return false;
        }

        issueNotes = "";
        return true;
    }

    private bool IsRemovalInProgress()
    {
        return awaitingRemoval || !stackLifter.IsIdle();
    }

    private void MarkRemovalStackLiftCompleted()
    {
        awaitingRemoval = false;
    }

    private bool AreRemovalIndicesContiguous(List<KeyValuePair<int, string>> removalIndices)
    {
        if (removalIndices.Count == 1) {
            return true;
        }
        
        removalIndices.Sort((KeyValuePair<int, string> a, KeyValuePair<int, string> b) => { return a.Key.CompareTo(b.Key);} );
        for (int i = 0; i < removalIndices.Count-1; ++i)
        {
            if( (removalIndices[i+1].Key - removalIndices[i].Key) != 1 )
            {
                return false;
            }
        }

        return true;
    }

    private bool AreAllCardsAlreadyRemoved(List<KeyValuePair<int, string>> removalIndexes)
    {
        return removalIndexes.All((KeyValuePair<int, string> cardIndexI) => { return IsCardInPublicRegistryAndNotOwnedBy< DeckController>(cardIndexI.Value); } );
    }

#region Press/Unpress Deck Visuals

    public void OnMouseDown()
    {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cantDraw);
        //don't do anything if we haven't animated in yet (we don't have any referencing anything)
        if (!hasAnimatedIn) { return; }

        //Extra check for when interacting with the deck during starting menu choice. 
        //This should probably be a more neat fix, but prevents the menus from behaving
        //unexpectedly, and looking bad at the same time.
        if (!ShouldDoShakeAnim)
        {
            return;
        }
        
        if(pressedAnim != null)
        {
            StopCoroutine(pressedAnim);
        }

        pressedAnim = StartCoroutine(PressDeckAnim());
    }

    public void OnMouseExit()
    {
        if(pressedAnim != null)
        {
            StopCoroutine(pressedAnim);
        }


        //Similar problem as in OnMouseDown
        if (!ShouldDoShakeAnim)
        {
            return;
        }
        
        StartCoroutine(UnpressDeckAnim());
    }

    public void OnMouseUpAsButton()
    {
        if (pressedAnim != null)
        {
            StopCoroutine(pressedAnim);
        }

        if (!ShouldDoShakeAnim)
        {
            return;
        }

        StartCoroutine(UnpressDeckAnim());
    }

    //Used to determine whether we should do the "press" shake animation
    //(because it will potentially carry over into a board inspection or menu)
    private bool ShouldDoShakeAnim => !MonoSingleton<MatchManager>.instance.MenuNavigation.IsAnyMenuOpen() ||
                                      MonoSingleton<MatchManager>.instance.MenuNavigation.CurrentMenu is BoardInspectionMenu;

    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false)
    {
        if (!hasAnimatedIn) { return; }
    }
    
    private IEnumerator PressDeckAnim()
    {
        float duration = MonoSingleton<MatchManager>.instance.paths.pressDuration;
        Vector3 scaleStart = this.transform.localScale;
        float widthVal = MonoSingleton<MatchManager>.instance.paths.pressScaleOffset;

        Vector3 scaleEnd = new Vector3(initScale.x * widthVal, initScale.y * pressScaleYAmt, initScale.z * widthVal);
        AnimationCurve pressCurve = MonoSingleton<MatchManager>.instance.paths.pressInCurve;

        for (float t = 0f; t < duration; t += Time.smoothDeltaTime)
        {
            this.transform.localScale = Vector3.Lerp(scaleStart, scaleEnd, pressCurve.Evaluate(t / duration));

            yield return null;
        }

        this.transform.localScale = scaleEnd;

        pressedAnim = null;
    }

    private IEnumerator UnpressDeckAnim()
    {
        float duration = MonoSingleton<MatchManager>.instance.paths.unpressDuration;
        Vector3 scaleStart = this.transform.localScale;

        Vector3 scaleEnd = new Vector3(initScale.x, initScale.y, initScale.z);
        AnimationCurve unpressCurve = MonoSingleton<MatchManager>.instance.paths.unpressCurve;

        for (float t = 0f; t < duration; t += Time.smoothDeltaTime) 
        {
            this.transform.localScale = Vector3.LerpUnclamped(scaleStart, scaleEnd, unpressCurve.Evaluate(t / duration));

            yield return null;
        }

        this.transform.localScale = scaleEnd;
    }
#endregion
    public void RefreshCardCount(int newCount)
    {
        int numCardsToAdd = newCount - deckCount;

        for (; numCardsToAdd > 0; --numCardsToAdd)
        {
            Card3D card = ManagerSingleton<RainierManager>.instance.cardSpawner.SpawnCard3D();
            card.SetData(playerID, "PRIVATE", null);
            card.view.SetupFullCardBack(playerID);
            card.SetOwnership(this, false);
        }

        for (; numCardsToAdd < 0; ++numCardsToAdd)
        {
            Card3D cardToRelease = GetFirstPrivateCard();
            OnLoseOwnership(new OwnerData() { card = cardToRelease}  );
            ManagerSingleton<RainierManager>.instance.cardSpawner.DespawnCard( cardToRelease );
        }
        
        deckCount = newCount;
        UpdateCounter();
    }

    public override void Reveal(Card3D card) {
        base.Reveal(card);
        card.positioner.SetMover(MonoSingleton<MatchManager>.instance.RevealMover);
        card.positioner.GoToPreviousMover();
    }
}
