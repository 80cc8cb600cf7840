/*
 * Takes temporary ownership of cards from a parent card or another PlayerCardOwner so the player
 * can drag them elsewhere. SetParentCard moves the parent to a dedicated mover and can make it
 * tappable to open the inspection menu. SetOwnerToProvideCards then claims the cards whose entity
 * IDs are listed, and parks an attached card's other cards on the invalid mover. ReturnHeldCards
 * undoes this in order: it clears forced highlights, returns the cards to the previous owner or
 * the match's waiting owner, restores the parked cards and finally the parent. While a card is the
 * provider, the hand's boundary is padded on the right.
 */
using System.Collections.Generic;
using _Rainier.Scripts.Decorators;
using MatchLogic;
using UnityEngine;
using System.Linq;

public class ReparentHandController : HandController, IBoardSelectionListener
{
	private HandFanExpandedInteractions expandedInteractions;
	
	#region References

	[SerializeField]
	[RequiredDecorator( "Need reference to PlayerController for initialization" )]
	private PlayerController playerControllerForInit;
	
	[SerializeField]
	[RequiredDecorator( "Required to do drag behavior" )]
	private CardDrag dragger;

	[SerializeField]
	[RequiredDecorator( "Required to show cards in inspection menu" )]
	private CardInspectionMenu cardInspectionMenu;
	
	[SerializeField]
	private CardMover parentCardMover;
	
	[SerializeField]
	private CardMover invalidCardMover;

	[SerializeField] 
	private bool addInspectionOverrideToParentCard;
	
	[SerializeField] 
	private float rightEdgeHandPadding = 500f;

	#endregion

	private Card3D currParentCard;
	private List<Card3D> nonDraggableCards = new List<Card3D>();
	public MatchLogic.AttachType currentAttachType { get; private set; }
	/// <summary>
	/// Remembered so ReturnOwnedCards knows where the claimed cards go back.
	/// </summary>
	private PlayerCardOwner previousOwner;
	/// <summary>
	/// Exposed as IsAwaitingSelection; true only while the parent's tap override is active.
	/// </summary>
	private bool isParentCardTappable;

	public override IHandFanInteraction interactable => expandedInteractions;
	private HandLayoutAsset ExpandedLayout => LayoutController.CurrLayout;

	public bool HoldDown { set => ExpandedLayout.HoldDown = value; }
	public Card3D ParentCard => currParentCard;
	public bool IsAwaitingSelection => isParentCardTappable;
	public bool IsHoldingCards => currParentCard != null;

	protected override void Awake()
	{
		base.Awake();
		Init( playerControllerForInit );
	
		expandedInteractions 
			= new HandFanPickupAllowedInteractions( this, ExpandedLayout, dragger, cardInspectionMenu, false, dragSensitivity, enforceHorizontalDragThreshold );
	}

	public void SetParentCard( Card3D parentCard, IEnumerable<string> validDraggableCardIDs )
	{
		currParentCard = parentCard;
		// Don't want parent card to highlight if selected
		parentCard.view.suppressSelectionHighlight = true;
		if( addInspectionOverrideToParentCard )
		{
			// Taps on the parent now go to this controller, and ReportSelection shows the parent
			// in the inspection menu.
			parentCard.OverrideOwnerTapBehavior( this, false );
			isParentCardTappable = true;
		}
		
		currParentCard.positioner.SetMover( parentCardMover );
		// The parent itself acts as the providing owner here.
		SetOwnerToProvideCards( currParentCard, validDraggableCardIDs );
	}

	public void ReportSelection( Card3D selection )
	{
		// The tapped card is ignored; the menu always shows the parent.
		cardInspectionMenu.Show( currParentCard );
	}

	public void SetAttachType(MatchLogic.AttachType attachType)
	{
		currentAttachType = attachType;
	}

	public void ResetAttachType()
	{
		currentAttachType = MatchLogic.AttachType.None;
	}

	public void SetOwnerToProvideCards( PlayerCardOwner owner, IEnumerable<string> validDraggableCardIDs )
	{
		previousOwner = owner;
		// Get the local player's cards that need to be reparented
		IEnumerable<Card3D> cards = owner.GetOwnedCards();

		// filter which cards may not be reparented
		List<Card3D> validCards = new List<Card3D>();
		nonDraggableCards.Clear();
		// For a deck, cards are fetched by ID in the Hand position instead of taken from the
		// deck's owned cards, and nonDraggableCards stays empty.
		if( owner is DeckController )
		{
			// Create new instances of cards for glowing from the deck
			foreach( string id in validDraggableCardIDs )
			{
				validCards.Add( MatchManager.instance.GetCard( id, BoardPos.Hand ) );
			}
		}
		else
		{
			foreach( var attachedCard in cards )
			{
				// Scans the ID list once per owned card, so the sequence is enumerated many times.
				var canDragCard = validDraggableCardIDs.Any( id => attachedCard.entityID == id );
				if( canDragCard )
				{
					if( currentAttachType != MatchLogic.AttachType.None )
					{
						// Only this attach type recategorizes the card as Trainer;
						// ReturnOwnedCards resets the override.
						if( currentAttachType == MatchLogic.AttachType.ToolAttachWithoutParentReplace )
						{
							attachedCard.SetCardCategoryOverride( CardCategory.Trainer );
						}
					}

					validCards.Add( attachedCard );
				}
				else
				{
					nonDraggableCards.Add( attachedCard );
				}
			}

			foreach( var nonDraggableCard in nonDraggableCards )
			{
				// Only cards still owned by a card are moved aside;
				// ReturnNonDraggableCardsToParent applies the same check when restoring them.
				if( nonDraggableCard.owner is Card3D )
				{
					nonDraggableCard.positioner.SetMover( invalidCardMover );
				}
			}
				
			
		}

		AssignCardsToController( validCards );

		// A card provider narrows the hand by rightEdgeHandPadding on the right; any other
		// provider gets the original boundary back.
		if( owner is Card3D )
		{
			LayoutController.SetHandRegionPadding( 0, rightEdgeHandPadding );
		}
		else
		{
			LayoutController.ResetHandRegionPadding();
		}
	}

	public void ReturnHeldCards( bool returnedCardsMustWaitForServer = true )
	{
		// Highlights are cleared first, while ownedCards still lists the cards about to be handed
		// back.
		foreach( Card3D card in ownedCards )
		{
			SetCardForcedDraggableHighlight(card, false);
		}
		ReturnOwnedCards( returnedCardsMustWaitForServer ); 
		
		ReturnNonDraggableCardsToParent(); 

		// Parent changes are undone only if a parent was set; currParentCard is nulled either way.
		if( currParentCard != null )
		{
			currParentCard.view.suppressSelectionHighlight = false;
			if( addInspectionOverrideToParentCard )
			{
				currParentCard.ClearOwnerTapBehaviorOverride();
				isParentCardTappable = false;
			}
			currParentCard.positioner.GoToPreviousMover();
		}
		currParentCard = null;
	}

	public void AssignCardsToController( IEnumerable<Card3D> cards )
	{
		foreach( Card3D card in cards )
		{
			card.SetOwnership( this );
		}
	}

	public void MoveOwnedCardsToOffscreenMover()
	{
		foreach( Card3D card in ownedCards )
		{
			card.positioner.SetMover( invalidCardMover );
		}
	}

	public void ReturnOwnedCardsToHandMover()
	{
		foreach( Card3D card in ownedCards )
		{
			// Each card goes back to this controller's mover before the slots are refreshed to
			// settle them.
			card.ReturnToOwner();
		}
		// try to adjust back into their slots
		LayoutController.RefreshAllSlots();
	}
	private void ReturnOwnedCards( bool returnedCardsMustWaitForServer ) 
	{
		// With no remembered owner, nothing is returned.
		if( previousOwner == null )
		{
			return;
		}
		// Return cards to previous owner. Defer until they're confirmed if needed.
		var cardsToReturn = GetOwnedCards().ToArray();
		ICardOwner owner;
		// A card parent gets its cards back directly; any other owner receives them through the
		// match's WaitingOwner when the server must confirm first.
		if( previousOwner is Card3D parentCard )
		{
			owner = previousOwner;
		}
		else
		{
			owner = returnedCardsMustWaitForServer 
				? (ICardOwner)MatchManager.instance.WaitingOwner 
				: previousOwner;	
		}
		
		for( int i = 0; i < cardsToReturn.Length; ++i )
		{
			cardsToReturn[i].ResetCardCategoryOverride();
			cardsToReturn[i].SetOwnership( owner );
		}
	}

	private void ReturnNonDraggableCardsToParent()
	{
		foreach( var nonDraggableCard in nonDraggableCards )
		{
			if( nonDraggableCard.owner is Card3D )
			{
				nonDraggableCard.positioner.GoToPreviousMover();
			}
		}
		nonDraggableCards.Clear();
	}

	public override bool IsPickupAllowed()
	{
		return true;
	}
	
	public override void AddCard( Card3D card )
	{
		LayoutController.AddCard( card );
	}

	public override void RemoveCard( Card3D card )
	{
		LayoutController.RemoveCard( card );
	}

	/// <summary>
	/// Acts only when the current layout is a HandFanExpandedLayoutAsset.
	/// </summary>
	public void LowerHand()
	{
		(LayoutController.CurrLayout as HandFanExpandedLayoutAsset )?.LowerHand();
	}

	public void RaiseHand()
	{
		ExpandedLayout?.RaiseHand();
	}

	public void RecallDraggedCards()
	{
		expandedInteractions.RecallDraggedCards();
	}

	public void SetCardDraggability( bool areCardsDraggable )
	{
		expandedInteractions.SetCardDraggability( areCardsDraggable );
		foreach( Card3D card in ownedCards )
		{
			// No interactions, but still want the highlight to show
			SetCardForcedDraggableHighlight( card, areCardsDraggable);
		}
	}

	/// <summary>
	/// Losing drag focus brings the hand back up.
	/// </summary>
	public override void OnDragFocusLost( Card3D card )
	{
		RaiseHand();
	}

	public void ReEvaluateSelectionHighlightsOfOwnedCards()
	{
		// User may have selected the card before turning the 'SetCardDraggable' on
		foreach( Card3D card in ownedCards )
		{
			card.ReEvaluateSelectionHighlights();
		}
	}

	/// <summary>
	/// Order matters: the forced highlight is set first, then selection highlights decide whether a
	/// select highlight covers it.
	/// </summary>
	public void SetCardForcedDraggableHighlight( Card3D card, bool forceHighlight )
	{
		// This will highlight the card immediately 
		// Ex: setCardDraggable to true -> this card will look draggable
		card.view.SetForcedDraggableHighlight( forceHighlight );
		// This will re-evaluate if the drag highlight should be overwritten by a select highlight
		card.ReEvaluateSelectionHighlights();
	}

}
