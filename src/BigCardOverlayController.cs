/*
 * Shows an enlarged card with its previous and next neighbours on either side, so the user can
 * slide through a sequence of ArchetypeDBCards supplied by an IAdjacentArchetypeCardStackProvider.
 * Setup opens the overlay and lays out the first card. NextClicked and PrevClicked ask the
 * provider for the neighbour and go through SetupForNewArchetype, which rotates three card slots,
 * refreshes the center card and preloads the art of the neighbour that has just come into view.
 * Three CardPositioners travel between three fixed CardMover targets. Every image bundle name that
 * is shown or preloaded is recorded so that OnDisable can unload it.
 */
using System.Collections.Generic;
using CardDatabase.DataAccess;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Slideable overlay for previewing a set of ArchetypeDBCards. Ordered from lower div nums to upper div nums. 
/// </summary>
public class BigCardOverlayController : OverlayScreenGroup
{
    
    /// <summary>
    /// Parts for the center card; the cycle methods hand it a new graphic loader after each slide,
    /// so it always draws through whichever loader is in the center slot at that moment.
    /// </summary>
    [FormerlySerializedAs("cardParts")]
    
    [SerializeField]
    protected CardCountStackParts selectedCardParts;
    
    /// <summary>
    /// Loader for the center slot; reassigned together with the left and right loaders by
    /// CycleAssignmentsRightToLeft and CycleAssignmentsLeftToRight.
    /// </summary>
    [SerializeField]
    protected AssetBundleGraphicLoader centerCardGraphicLoader;

    /// <summary>
    /// The positioner fields rotate among the three slots as cards slide, while the three movers
    /// stay put and act as the fixed left, center and right targets.
    /// </summary>
    [SerializeField]
    private CardPositioner selectedCardPositioner;
    [SerializeField]
    private CardMover selectedCardRectMover;

    [SerializeField]
    private AssetBundleGraphicLoader leftCardGraphicLoader;
    [SerializeField]
    private CardCountStackParts leftCardCountStackParts;
    [SerializeField]
    private CardPositioner leftCardRectPositioner;
    [SerializeField]
    private CardMover leftCardRectMover;
    [SerializeField]
    private AssetBundleGraphicLoader rightCardGraphicLoader;
    [SerializeField]
    private CardCountStackParts rightCardCountStackParts;

    [SerializeField]
    private CardPositioner rightCardRectPositioner;
    [SerializeField]
    private CardMover rightCardRectMover;

	[SerializeField]
    private GameObject UIHolder; // Used so we can hide the buttons easily. 
    [SerializeField]
    private GameObject prevButton;
    [SerializeField]
    private GameObject nextButton;

    [SerializeField]
    protected CardValidityDisplayParts cardValidityDisplayParts; //Screens that show the validity need to render this in a different manner.
	
	protected int selectedCardIndex {get; private set;} = -1; // The currently displaying card's index. The center one.

	protected CardDatabase.DataAccess.CardDataRow selectedCard { get; private set; }
	protected ArchetypeDBCards selectedStack { get; private set; }
	/// <summary>
	/// Holds every image bundle name used for the center card or a preloaded neighbour; as a set, a
	/// bundle seen several times is unloaded only once in OnDisable.
	/// </summary>
	private HashSet<string> loadedHighResBundles = new HashSet<string>();

	/// <summary>
	/// Cached on the first Setup and passed to the overlay stack to open this screen.
	/// </summary>
	private OverlayScreenGroup thisOverlayScreen;

	/// <summary>
	/// NextClicked uses RIGHT_TO_LEFT, PrevClicked uses LEFT_TO_RIGHT, and the first layout in
	/// Setup uses STAY.
	/// </summary>
	public enum SlideDirection
	{
		STAY = 0,
		RIGHT_TO_LEFT = 1,
		LEFT_TO_RIGHT = 2
	};
	
	protected IAdjacentArchetypeCardStackProvider _adjacentStackProvider;
	protected IAdjacentArchetypeCardStackProvider _adjacentProvider;

	/// <summary>
	/// Every neighbour lookup goes through this property, so a subclass can override it to supply a
	/// provider other than the one given to SetAdjacentProvider.
	/// </summary>
	protected virtual IAdjacentArchetypeCardStackProvider CurrentAdjacentProvider => _adjacentProvider;
	
	/// <summary>
	/// Sets the reference to the provider
	/// </summary>
	/// <param name="newProvider"></param>
	public void SetAdjacentProvider(IAdjacentArchetypeCardStackProvider newProvider)
	{
		_adjacentProvider = newProvider;
	}

    void Start()
    {
        // The overlay starts inactive until it is opened.
        this.gameObject.SetActive(false);
        // Pairs each positioner with the mover of its own slot before any card is cycled.
        selectedCardPositioner.SetMover(selectedCardRectMover);
        leftCardRectPositioner.SetMover(leftCardRectMover);
        rightCardRectPositioner.SetMover(rightCardRectMover);
    }

	protected virtual void Initialize()
	{
		
	}
	
    public void Setup(ArchetypeDBCards archetypeStack)
    {
	    //this avoids racing, shop and pack opening already do this on their own
	    ManagerSingleton<RainierManager>.instance._mainMenuController.globalObjects.navBar?.Hide();
	    
        selectedCard = archetypeStack.GetPreferredDisplayCard();

        selectedCardIndex = CurrentAdjacentProvider.GetCardIndex(archetypeStack);
        
		if (thisOverlayScreen == null)
		{
			thisOverlayScreen = this.GetComponent<OverlayScreenGroup>();
		}
		ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.OpenOverlay(thisOverlayScreen);

		if (CurrentAdjacentProvider == null)
		{
			if (UIHolder)
			{
				UIHolder.SetActive(false);
			}
		}
		else
		{
			if(UIHolder)
			{
				UIHolder.SetActive(true);
			}

			selectedCardIndex = CurrentAdjacentProvider.GetCardIndex(archetypeStack);
		}

		// STAY lays out the center card and preloads both neighbours without moving any slot.
		SetupForNewArchetype(archetypeStack, SlideDirection.STAY);
	}

	protected virtual void SetupLargeCard(ArchetypeDBCards archetypeStack, SlideDirection direction = SlideDirection.STAY)
	{

		SetupSelectedCard(archetypeStack);
		SetupNextAndPrevCards(archetypeStack, direction);
    }

	private void SetupNextAndPrevCards(ArchetypeDBCards archetypeStack, SlideDirection slideDirection = SlideDirection.STAY)
	{

		// Getting the previous card, and sending it down below.
		selectedCardIndex = CurrentAdjacentProvider.GetCardIndex(archetypeStack);

		// The provider signals that there is no neighbour with a default Key, which hides the
		// matching button and skips the preload for that side.
		KeyValuePair<ArchetypeDBCards, int> prevCardDataPair = CurrentAdjacentProvider.GetPreviousCard(archetypeStack, selectedCardIndex);

        if (prevButton)
        {
		    prevButton.SetActive(!prevCardDataPair.Key.IsDefault);
        }

        // On a slide only the side that has just come into view needs new art: after a move to the
        // next card, the old center becomes the left card and keeps its loaded image, so only the
        // right side is preloaded; a move back is the reverse.
        if (slideDirection == SlideDirection.STAY || slideDirection == SlideDirection.LEFT_TO_RIGHT)
        {
            if (!prevCardDataPair.Key.IsDefault)
            {
                PreloadFullArt(prevCardDataPair.Key, leftCardCountStackParts);
            }
        }
		// Get the next card, and send it down below
		KeyValuePair<ArchetypeDBCards, int> nextCardDataPair = CurrentAdjacentProvider.GetNextCard(archetypeStack, selectedCardIndex);

        if (nextButton)
        {
		    nextButton.SetActive(!nextCardDataPair.Key.IsDefault);
        }

        if (slideDirection == SlideDirection.STAY || slideDirection == SlideDirection.RIGHT_TO_LEFT)
        {
            if (!nextCardDataPair.Key.IsDefault)
            {
                PreloadFullArt(nextCardDataPair.Key, rightCardCountStackParts);
            }
        }
    }

	/// <summary>
	/// After a slide this runs with the loaders already rotated, so the center parts draw into the
	/// loader that held the preloaded neighbour.
	/// </summary>
	private void SetupSelectedCard(ArchetypeDBCards archetypeStack)
	{
		selectedCard = archetypeStack.GetPreferredDisplayCard();
		selectedStack = archetypeStack;

		string assetBundleName = selectedCard.GetImageAssetBundleName();

		AddAssetToLoadedHighResList(assetBundleName);
		selectedCardParts.Setup(selectedCard, assetBundleName);

		if (cardValidityDisplayParts)
		{
			cardValidityDisplayParts.Setup(selectedCard);
		}
	}

	private void AddAssetToLoadedHighResList(string imageAssetBundleName)
	{
		if (!loadedHighResBundles.Contains(imageAssetBundleName))
		{
			loadedHighResBundles.Add(imageAssetBundleName);
		}
	}

	/// <summary>
	/// Does nothing if that side has no stack parts. Otherwise it starts loading the neighbour's
	/// preferred card image, passes its parallel-holo flag and records the bundle for unloading.
	/// </summary>
	private void PreloadFullArt(ArchetypeDBCards shownCardStack, CardCountStackParts targetCardCountStackParts)
	{
		if (!targetCardCountStackParts)
		{
			return;
		}

		CardDataRow preferredCard = shownCardStack.GetPreferredDisplayCard();
		string assetBundleName = preferredCard.GetImageAssetBundleName();
		AddAssetToLoadedHighResList(assetBundleName);

		targetCardCountStackParts.BeginFullCardImageLoad(assetBundleName, preferredCard.IsParallelHolo);
	}
	
	/// <summary>
	/// Shows a single card in the center without touching selectedStack, the neighbours or the
	/// validity display.
	/// </summary>
	protected virtual void SetupLargeCard(CardDatabase.DataAccess.CardDataRow card)
	{
		selectedCard = card;
		
		string assetBundleName = selectedCard.GetImageAssetBundleName();

		AddAssetToLoadedHighResList(assetBundleName);
		selectedCardParts.Setup(selectedCard, assetBundleName);
	}

	/// <summary>
	/// When there is no next card the overlay closes instead of sliding.
	/// </summary>
	public void NextClicked()
	{
		KeyValuePair<ArchetypeDBCards, int> nextCardAndIndex = CurrentAdjacentProvider.GetNextCard(selectedStack, selectedCardIndex);
		if (nextCardAndIndex.Key.IsDefault)
		{
			ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.CloseOverlay();
		}
		else
		{
			// SetupNextAndPrevCards later reads the index again from the provider.
			selectedCardIndex = nextCardAndIndex.Value;
			selectedCard = nextCardAndIndex.Key.GetPreferredDisplayCard();
			SetupForNewArchetype(nextCardAndIndex.Key, SlideDirection.RIGHT_TO_LEFT);
		}
	}

	public void PrevClicked()
	{
		// Mirrors NextClicked: when there is no previous card the overlay closes, otherwise the
		// previous card slides in from the left.
		KeyValuePair<ArchetypeDBCards, int> prevCardAndIndex = CurrentAdjacentProvider.GetPreviousCard(selectedStack, selectedCardIndex);
		if (prevCardAndIndex.Key.IsDefault)
		{
			ManagerSingleton<RainierManager>.instance._mainMenuController.overlays.CloseOverlay();
		}
		else
		{
			selectedCardIndex = prevCardAndIndex.Value;
			selectedCard = prevCardAndIndex.Key.GetPreferredDisplayCard();
			SetupForNewArchetype(prevCardAndIndex.Key, SlideDirection.LEFT_TO_RIGHT);
		}
	}

	protected virtual void SetupForNewArchetype(ArchetypeDBCards archetypeStack, SlideDirection direction)
	{
		switch (direction)
		{
			case SlideDirection.STAY:
			{
				SetupLargeCard(archetypeStack, direction);
				break;
			}
			case SlideDirection.RIGHT_TO_LEFT:
			{
				CycleRightToLeft(archetypeStack);
				break;
			}
			// Covers LEFT_TO_RIGHT, the direction PrevClicked uses.
			default:
			{
				CycleLeftToRight(archetypeStack);
				break;
			}
		}
	}

	/// <summary>
	/// Each ClearHistory stops a positioner's running transition before it gets a new target. The
	/// center card heads to the left mover and the right card to the center. The old left card is
	/// reparented under the right mover and snapped to its world position, so it reappears on the
	/// right instead of sweeping across the screen. With positioners A, B and C in the left, center
	/// and right slots, the result is B left, C center and A right.
	/// </summary>
	private void CycleRightToLeft(ArchetypeDBCards archetypeCard)
	{
		//Kill Tweens.
		selectedCardPositioner.ClearHistory();
		//----> Move center card to the left.
		selectedCardPositioner.SetMover(leftCardRectMover);

		rightCardRectPositioner.ClearHistory();
		//----> Move right card to the center.
		rightCardRectPositioner.SetMover(selectedCardRectMover);

		leftCardRectPositioner.ClearHistory();
		leftCardRectPositioner.SetParent(rightCardRectMover.transform, true);
		leftCardRectPositioner.SetWorldTransform(rightCardRectMover.transform.position, rightCardRectMover.transform.rotation);
		//----> Move Left Card to new location. 
		leftCardRectPositioner.SetMover(rightCardRectMover);

		// The slot fields must be rotated before SetupLargeCard, so that the center parts and the
		// next preload use the loaders now sitting in those slots.
		CycleAssignmentsRightToLeft();
		SetupLargeCard(archetypeCard, SlideDirection.RIGHT_TO_LEFT);
    }

	/// <summary>
	/// Mirror of CycleRightToLeft: the center card goes right, the left card comes to the center,
	/// and the old right card is snapped under the left mover to become the new left card.
	/// </summary>
	private void CycleLeftToRight(ArchetypeDBCards archetypeCard)
	{
		//stop transitions
		selectedCardPositioner.ClearHistory();
		//Move center card to back, old-right.
		selectedCardPositioner.SetMover(rightCardRectMover);

		leftCardRectPositioner.ClearHistory();

		leftCardRectPositioner.SetMover(selectedCardRectMover);

		rightCardRectPositioner.ClearHistory();
		rightCardRectPositioner.SetParent(leftCardRectMover.transform, true);
		rightCardRectPositioner.SetWorldTransform(leftCardRectMover.transform.position, leftCardRectMover.transform.rotation);
		rightCardRectPositioner.SetMover(leftCardRectMover);

		CycleAssignmentsLeftToRight();
		SetupLargeCard(archetypeCard, SlideDirection.LEFT_TO_RIGHT);
    }
    
    /// <summary>
    /// Rotates positioner and loader references to match the motion started in CycleRightToLeft;
    /// the left values are saved first because they end up on the right.
    /// </summary>
    private void CycleAssignmentsRightToLeft()
    {
        CardPositioner leftRectPos = leftCardRectPositioner;
        AssetBundleGraphicLoader leftCardLoad = leftCardGraphicLoader;

        leftCardRectPositioner = selectedCardPositioner;
        leftCardGraphicLoader = centerCardGraphicLoader;

        selectedCardPositioner = rightCardRectPositioner;
        centerCardGraphicLoader = rightCardGraphicLoader;

        rightCardRectPositioner = leftRectPos;
        rightCardGraphicLoader = leftCardLoad;

        selectedCardParts.AssignGraphicLoader(centerCardGraphicLoader);
    }

    /// <summary>
    /// The same rotation in the other direction; the right values are saved first because they move
    /// to the left slot.
    /// </summary>
    private void CycleAssignmentsLeftToRight()
    {
        CardPositioner rightRectPos = rightCardRectPositioner;
        AssetBundleGraphicLoader rightCardLoad = rightCardGraphicLoader;

        rightCardRectPositioner = selectedCardPositioner;
        rightCardGraphicLoader = centerCardGraphicLoader;

        selectedCardPositioner = leftCardRectPositioner;
        centerCardGraphicLoader = leftCardGraphicLoader;

        leftCardRectPositioner = rightRectPos;
        leftCardGraphicLoader = rightCardLoad;

        selectedCardParts.AssignGraphicLoader(centerCardGraphicLoader);
    }
	/// <summary>
	/// Setup hides the nav bar, so it is refreshed here when the overlay goes away.
	/// </summary>
	private void OnDisable()
	{
		if(RainierManager.instance != null)
			RainierManager.instance._mainMenuController.globalObjects.navBar?.Refresh();

		// When this screen is closed, everything is unloaded to save memory.
		// Subsequent loads go faster due to the cached asset bundles.
		if (AssetBundleManager.instance != null && loadedHighResBundles != null)
		{
			// Only bundles that are still loaded are unloaded, under the "Overlay" tag; clearing
			// the set afterwards stops a later closing from unloading them again.
			foreach (string bundleName in loadedHighResBundles)
			{
				if (AssetBundleManager.instance.IsAssetBundleLoaded(bundleName))
				{
					AssetBundleManager.instance.UnloadAssetBundle(bundleName, "Overlay");
				}
			}

			loadedHighResBundles.Clear();
		}
	}
}
