/*
 * Older pack opening built on a PlayableDirector timeline with a fixed set of card slots.
 * LoadInnerCards fills the slots and counts loads, and Update watches the timeline clock against a
 * queue of timed markers. When the clock nears a marker, playback is stopped and held on that
 * marker's time, the matching rarity effect is turned on and currentState moves up. StepAnimation
 * then either resumes the timeline or, if it is still running, speeds it up. Playback speed
 * applies to both the timeline root and the listed particle systems.
 */
using System.Collections.Generic;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.Playables;

public class ContentItem3DAsset_Booster_Deprecated : ContentItem3DAsset
{
    public CardBasic[] cards = new CardBasic[0];
    public ParticleSystem[] rootParticles = new ParticleSystem[0];
    public GameObject[] rarityEffects = new GameObject[0];
    [Header("Booster References")]
    public PlayableDirector animDirector;

    [Header("Variables")]
    public float fastForwardMod = 4f;

    private const float animationMarkerMargin = 0.333334f;

    public int currentState { get; private set; }

    #region Initialization

    public override void Load(GrantedItem itemData, System.Action<bool> OnLoadComplete)
    {
        this.itemData = itemData;

        if (graphicsLoader != null)
        {
            (graphicsLoader as ItemGraphicsLoader).Load(itemData.itemData, OnLoadComplete);
        }
    }

    private int cardLoadedCount;
    private System.Action<bool> OnLoadComplete;
    public void LoadInnerCards(List<GrantedItem> cardsInfo, System.Action<bool> OnLoadComplete)
    {
        this.OnLoadComplete = OnLoadComplete;

        animDirector.Stop();
        SetPlaybackSpeed(1f);

        CreateMarkers();

        int cardI = 0;
        // Slots with no granted card count as already loaded. With five slots and three cards the
        // count starts at 2, so three callbacks finish it; with zero cards the check below
        // finishes at once.
        int dummyCardCount = Mathf.Max(0, cards.Length - cardsInfo.Count);
        cardLoadedCount = dummyCardCount;

        // After cards loaded, init stuff
        errorLoadingCard = false;
        CheckLoadComplete();
        foreach (GrantedItem itemData in cardsInfo)
        {
            // Cards beyond the number of slots are left out.
            if (cardI >= cards.Length)
            {
                return;
            }
            cards[cardI].Init(itemData.clientId, -1, OnCardLoadComplete);
            cardI++;
        }
    }

    private bool errorLoadingCard;
    private void OnCardLoadComplete(bool successful)
    {
        if (!successful)
        {
            errorLoadingCard = true;
        }

        cardLoadedCount++;
        CheckLoadComplete();
    }

    private void CheckLoadComplete()
    {
        if (cardLoadedCount >= cards.Length)
        {
            OnLoadComplete?.Invoke(!errorLoadingCard);
        }
    }

    #endregion

    #region Handling Animation

    public bool StepAnimation(int state)
    {
        if (animDirector.state == PlayState.Playing)
        {
            // Clear the markers so no errors occur
            if (state > currentState && markers != null && markers.Count > 1)
            {
                markers.Dequeue();
            }

            SetPlaybackSpeed(fastForwardMod);
            return false;
        }
        else
        {
            animDirector.Play();
        }

        return true;
    }
    
    // Have to use the update timestamps...bleh
    private Queue<TimelineMarker> markers = new Queue<TimelineMarker>();
    private void SetCurrentCard(int cardI)
    {
        if (cardI < 0 || cardI >= cards.Length || cards[cardI] == null)
        {
            return;
        }

        // Exactly one rarity effect stays active, the one whose index equals the card's rarity
        // tier; a tier outside the array turns them all off.
        int rarityTier = ContentItemGrantingServerUtils.GetRarityTier(cards[cardI].dataRow.Rarity.ClientSortOrder);
        for (int i = 0; i < rarityEffects.Length; i++)
        {
            rarityEffects[i].SetActive(rarityTier == i);
        }
    }
    
    public System.Action<TimelineMarker> OnTimelineMarker;
    private void OnAnimationEvent(TimelineMarker marker)
    {
        // Marker index 0 maps to slot -1, so the load marker turns on no effect; marker n selects
        // card slot n-1.
        SetCurrentCard(marker.index - 1);

        animDirector.Stop();
        SetPlaybackSpeed(1f);
        // Stopping, setting the time and evaluating freezes the timeline on the marker's frame
        // until the next step plays it again.
        animDirector.time = marker.timeStamp;
        animDirector.Evaluate();

        OnTimelineMarker?.Invoke(marker);

        currentState++;
    }
    
    private void SetPlaybackSpeed(float speed)
    {
        // Need to do this to reinit playables after pausing, otherwise they dont regraph right
        if (animDirector.state != PlayState.Playing)
        {
            animDirector.RebuildGraph();
        }
        
        animDirector.playableGraph.GetRootPlayable(0).SetSpeed(speed);

        for (int i = 0; i < rootParticles.Length; i++)
        {
            ParticleSystem.MainModule particle = rootParticles[i].main;
            particle.simulationSpeed = speed;
        }
    }   

    #endregion

    #region Update

    private void CreateMarkers()
    {
        markers.Clear();
        
        markers.Enqueue(new TimelineMarker(0, "Booster Loaded", 0.5));
        markers.Enqueue(new TimelineMarker(1, "Card 1 Revealed", 2));
        markers.Enqueue(new TimelineMarker(2, "Card 2 Revealed", 3.5));
        markers.Enqueue(new TimelineMarker(3, "Card 3 Revealed", 5));
        markers.Enqueue(new TimelineMarker(4, "Card 4 Revealed", 6.5));
        markers.Enqueue(new TimelineMarker(5, "Card 5 Revealed", 8.5));
    }

    private void Update()
    {
        // A marker fires once the clock is within animationMarkerMargin of its timestamp, for
        // example the 2 s card 1 marker at about 1.67 s; one marker is handled per frame.
        if (markers != null && markers.Count > 0 && (animDirector.time >= markers.Peek().timeStamp - animationMarkerMargin))
        {
            OnAnimationEvent(markers.Dequeue());
        }
    }

    public class TimelineMarker
    {
        public double timeStamp;
        public int index;
        public string friendlyName = "";

        public TimelineMarker(int index, string friendlyName, double timeStamp)
        {
            this.friendlyName = friendlyName;
            this.timeStamp = timeStamp;
            this.index = index;
        }
    }

    #endregion
}
