using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using UnityEngine;

/// <summary>
/// Defines a PlayerCardOwner that essentially behaves as a grid/dump meant to coerce the player to inspect multiple cards at once.
/// Hooks into display grid logic to ensure that the grid remains visible as cards come/go.
/// Preserved as its own class in case further refinement is need to the core flow for different scenarios.
/// </summary>
public abstract class CardPileOwner : PlayerCardOwner
{
	[SerializeField, RequiredDecorator("Required for inspecting cards")] private CardInspectionMenu cardInspectionMenu;
	
	protected List<Card3D> cardsInPile = new ();

	// Temp: Declare a variable that decides whether the display grid closes if the player loses ownership of a card.
	// This may become deprecated if the desired behavior is to force close this grid if the player loses any card they may be in inspection of.
	// However, this may be useful in the future if we find that quallity of life + specific use case scenarios require it.
	private bool hideGridDisplayOnLoseOwnership = true;

    #region Child classes Must Implement
    /// <summary>
    /// This class currently expects independent hookups to a specific visual overlay behaving as an inspection display.
    /// Ref to a class implementing this interface should be provided by each child class that derives from this class.
    /// </summary>
    protected abstract IMultiCardDisplayOverlay GetDisplayGridOverlay();
    #endregion
	
	#region Base Class Overrides
	/// <summary>
	/// This class is currently specific to non-interactable card grid display interactions
	/// </summary>
	public override bool IsPersistentOwner => true;


	/// <summary>
	/// The base registry update runs before the card is added to the pile, so the pile list is only
	/// appended once the base class has recorded the gain.
	/// </summary>
	protected override void AddGainedCardToLocalRegistry(OwnerData data, bool gainedFromDrop)
	{
		base.AddGainedCardToLocalRegistry(data, gainedFromDrop);
		cardsInPile.Add(data.card);
	}

	protected override void RemoveCardFromLocalRegistry(OwnerData data)
	{
		base.RemoveCardFromLocalRegistry(data);
		cardsInPile.Remove(data.card);
	}

	/// <summary>
	/// Any card leaving the pile always closes the single-card inspection menu; the grid is closed
	/// only while hideGridDisplayOnLoseOwnership is set, which it is by default.
	/// </summary>
	protected override void CloseCoveringOverlaysAfterCardLoss(OwnerData data, bool droppingCard, bool reveal)
	{
		base.CloseCoveringOverlaysAfterCardLoss(data, droppingCard, reveal);
		
		if (cardInspectionMenu.isOpen)
		{
			cardInspectionMenu.Close();
		}

		if (hideGridDisplayOnLoseOwnership)
		{
			var displayGrid = GetDisplayGridOverlay();

			if (displayGrid.IsInspectionGridOpen())
			{
				displayGrid.CloseInspectionGrid();
			}
		}
	}

	/// <summary>
	/// isAltPress is ignored, so alt and normal presses follow the same rule.
	/// </summary>
	protected override bool CanShowDeepInspection(Card3D card, bool isAltPress)
	{
		//If the pile's display grid is open, restrict deep inspections (clicking a card should simply close the grid)
		//Also restrict deep inspection if shallow inspection is already open (stop player from spamming the alt press)
		return !GetDisplayGridOverlay().IsInspectionGridOpen() && !IsInspectingSingleCard();
	}

	/// <summary>
	/// The grid receives a snapshot copy of the owned cards, so later gains and losses do not
	/// change the list it was handed.
	/// </summary>
	protected override void ShowDeepInspection(Card3D tappedCard)
	{
		GetDisplayGridOverlay().ShowCardGridInspectionOverlay(GetOwnedCards().ToList());
	}

	/// <summary>
	/// Shallow inspection is only possible from inside an open grid, which makes it the second step
	/// after a deep inspection.
	/// </summary>
	protected override bool CanShowShallowInspection(Card3D tappedCard)
	{
		return GetDisplayGridOverlay().IsInspectionGridOpen() && !cardInspectionMenu.isOpen && AllowInspectionOfSingleCard(tappedCard);
	}

	protected override void ShowShallowInspection(Card3D tappedCard)
	{
		cardInspectionMenu.Show(tappedCard);
	}

	/// <summary>
	/// Returns the live list, not a copy, so callers enumerating it while cards are gained or lost
	/// will see it change.
	/// </summary>
	public override IEnumerable<Card3D> GetOwnedCards()
	{
		return cardsInPile;
	}
	#endregion

	#region Class Members

	public void SetGridDisplayCloseOnLoseOwnership(bool shouldClose)
	{
		hideGridDisplayOnLoseOwnership = shouldClose;
	}

	public void CloseDisplayGridOverlay()
	{
		GetDisplayGridOverlay().CloseInspectionGrid();
	}
	
	protected bool IsInspectingSingleCard()
	{
		return cardInspectionMenu.isOpen;
	}
	
	/// <summary>
	/// Subclasses can override this to stop particular cards being inspected on their own from the
	/// grid.
	/// </summary>
	protected virtual bool AllowInspectionOfSingleCard(Card3D card) => true;
	#endregion
}
