/*
 * Shows a card's damage counters as a hand of draggable damage cards. SetParentCard moves the
 * parent to its own mover and sets up counters for the damage that may move. GetDCBreakdown splits
 * the remaining amount into rising denominations, and UpdateDamageBreakdown spawns or despawns
 * cards to match and sets each card's value. Removing a card subtracts its counters from the
 * remaining total. ReturnParentToBoard despawns all counters and sends the parent back.
 */
using System;
using _Rainier.Scripts.Decorators;
using MatchLogic;
using UnityEngine;
using System.Collections.Generic;

public class ReparentDamageController : HandController
{
	private HandFanExpandedInteractions expandedInteractions;

	[SerializeField]
	private PlayerController playerControllerForInit;
	
	#region References

	[SerializeField]
	[RequiredDecorator( "Required to do drag behavior" )]
	private CardDrag dragger;
	
	[SerializeField]
	private CardMover parentCardMover;

	#endregion

	private List<int> damageBreakdown = new List<int>();
	private List<Card3D> damageCards = new List<Card3D>();
	public Card3D currParentCard { get; private set; }
	private int totalRemainingDC;
	/// <summary>
	/// Defaults used until SpawnDamageCounters supplies real bounds.
	/// </summary>
	private int currMinDenom = 1;
	private int currMaxDenom = 1;

	public override IHandFanInteraction interactable => expandedInteractions;
	private HandLayoutAsset ExpandedLayout => LayoutController.CurrLayout;
	
	
	protected override void Awake()
	{
		base.Awake();
		Init( playerControllerForInit );
	
		expandedInteractions 
			= new HandFanPickupAllowedInteractions( this, ExpandedLayout, dragger, null, true, dragSensitivity, enforceHorizontalDragThreshold );
	}

	public void SetParentCard( Card3D parentCard, int maxMovableDamage, int minDenomination, int maxDenomination )
	{
		currParentCard = parentCard;
		currParentCard.positioner.SetMover( parentCardMover );
		var cardDamageAmount = parentCard.health.GetCurrentDamageCounters();
		// A max of -1 moves all counters; with a max of 3 and 5 counters, 3 move.
		var totalDamageToMove = maxMovableDamage == -1 ? cardDamageAmount : Mathf.Min( maxMovableDamage, cardDamageAmount );
		SpawnDamageCounters( totalDamageToMove, minDenomination, maxDenomination );
	}

	public void RaiseHand()
	{
		ExpandedLayout.RaiseHand();
	}

	public void LowerHand( float lowerDistance = 0.0f )
	{
		ExpandedLayout.LowerHand( lowerDistance );
	}

	public void ReturnParentToBoard()
	{
		DespawnDamageCounters();

		// Return parent to its previous place
		currParentCard.positioner.GoToPreviousMover();
		currParentCard = null;
	}

	public void SpawnDamageCounters( int numAvailableDC, int minDenom, int maxDenom )
	{
		currMaxDenom = maxDenom;
		currMinDenom = minDenom;
		totalRemainingDC = numAvailableDC;
		UpdateDamageBreakdown();
	}

	public void UpdateDamageBreakdown()
	{
		GetDCBreakdown( totalRemainingDC, currMinDenom, currMaxDenom, damageBreakdown );

		// Each pass ends only when damageCards grows, and AddCard is this class's only single-card
		// append.
		while( damageCards.Count < damageBreakdown.Count )
		{
			Card3D card = RainierManager.instance.cardSpawner.SpawnCard3D();
			card.SetToDamageMode( 0 );
			card.SetOwnership( this );
		}
		// Each pass ends only when damageCards shrinks, so this relies on despawning removing the
		// last card.
		while( damageCards.Count > damageBreakdown.Count )
		{
			RainierManager.instance.cardSpawner.DespawnCard( damageCards[damageCards.Count - 1] );
		}

		for( int i = 0; i < damageCards.Count; i++ )
		{
			// Each card shows its denomination times 10, so 3 counters display 30.
			damageCards[i].SetToDamageMode( damageBreakdown[i] * 10 );
		}
		LayoutController.ForceUpdateSorting();
	}

	/// <summary>
	/// Builds rising chunks of size minDenom, 2·minDenom and so on, capped by maxDenom (0 or less
	/// means no cap), and lowers a chunk when it would overshoot. Total 7 with min 1 and max 3
	/// gives 1, 2, 3, then 1, sorted to 1, 1, 2, 3.
	/// </summary>
	private void GetDCBreakdown( int totalDC, int minDenom, int maxDenom, List<int> breakdown )
	{
		breakdown.Clear();
		if( minDenom <= 0 )
		{
			minDenom = 1;
		}

		int remaining = totalDC;
		int nextVal = minDenom;
		while( remaining > 0 )
		{
			while( remaining - nextVal < 0 )
			{
				nextVal -= minDenom;
			}
			if( nextVal <= 0 )
			{
				nextVal = 1;
			}
			remaining -= nextVal;
			breakdown.Add( nextVal );
			if( maxDenom <= 0 || nextVal + minDenom <= maxDenom )
			{
				nextVal += minDenom; // Add more
			}
			// Caps the list at 100 entries.
			if( breakdown.Count >= 100 )
			{
				break; // Add a max for safety
			}
		}
		breakdown.Sort();
	}

	public void DespawnDamageCounters()
	{
		// Copied because removing cards through the layout may change damageCards during the loop.
		var despawnCards = new List<Card3D>( damageCards );

		for( int i = 0; i < despawnCards.Count; ++i )
		{
			LayoutController.RemoveCard( despawnCards[i] );
			RainierManager.instance.cardSpawner.DespawnCard( despawnCards[i] );
		}
		damageCards.Clear();
	}

	

	public override bool IsPickupAllowed()
	{
		return true;
	}
	
	public override void AddCard( Card3D card )
	{
		damageCards.Add( card );
		LayoutController.AddCard( card );
	}

	public override void RemoveCard( Card3D card )
	{
		// Only this path lowers the remaining total; DespawnDamageCounters bypasses it, so
		// despawning leaves the total untouched.
		totalRemainingDC -= card.health.GetCurrentDamageCounters();
		damageCards.Remove( card );
		LayoutController.RemoveCard( card );
	}

	public void RecallDraggedCards()
	{
		expandedInteractions.RecallDraggedCards();
	}

	public List<Card3D> GetDamageCards()
	{
		return damageCards;
	}

	public void SetCardDraggability( bool areCardsDraggable )
	{
		expandedInteractions.SetCardDraggability( areCardsDraggable );
	}

}
