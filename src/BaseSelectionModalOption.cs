/*
 * A base for drawer options that move cards between a selection source and a selection
 * destination. Setup keeps only the drag controller from EntitySelectionOptionSetupData. The
 * bridge methods move a card by setting its ownership to either sourceOwner or the serialized
 * destination. Derived classes supply RefreshSourceValidity and a sorted card provider. Nothing in
 * this class assigns sourceOwner.
 */
using UnityEngine;

public abstract class BaseSelectionModalOption : ModalDrawerOption, ICardSelectionBridge
{
	protected BaseSelectionModalOption() { }

	// Useful for any options class that needs to work with entity cards
	// Pass in a reporting menu and drag controller if DropDestination needs to revert to the selection owner
	// Pass in a dragger if the DropDestination's keeplastselectiondestination is desired
	public class EntitySelectionOptionSetupData : ModalOptionSetupData
	{
		public EntitySelectionOverlay ReportingMenu;
		public BaseCardDrag DragController;
		public MatchLogic.EntitySelection Selection;
		public BaseCardDrag.AllowedDragDirection destinationAllowedDragDirection;
		/// <summary>
		/// The constructor is protected, so only derived setup data types can be created.
		/// </summary>
		protected EntitySelectionOptionSetupData(EntitySelectionOverlay reportingMenu, BaseCardDrag dragger, MatchLogic.EntitySelection entitySelection, BaseCardDrag.AllowedDragDirection destPickupDir)
		{
			ReportingMenu = reportingMenu;
			DragController = dragger;
			Selection = entitySelection;
			destinationAllowedDragDirection = destPickupDir;
		}
	}

	[SerializeField]
	protected CardSelectionDestination destination;

	protected BaseCardOwner sourceOwner;
	protected BaseCardDrag DragController;

	public abstract void RefreshSourceValidity();

	public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

		// The direct cast throws on any other setup type. ReportingMenu, Selection and the drag
		// direction stay on the setup data and are not copied here.
		var selectedEntitySetupData = (EntitySelectionOptionSetupData)setupData;
		DragController = selectedEntitySetupData.DragController;
    }

	public void ReturnCardToSelectionSource(Card3D card)
	{
		card.SetOwnership(sourceOwner, false);
	}

	public void SendCardToSelectionDestination(Card3D card)
	{
		card.SetOwnership(destination, false);
	}

	public void AddCardToSelection(Card3D card)
	{
		// Unlike SendCardToSelectionDestination, this clears the positioner's history before the
		// card changes owner.
		card.positioner.ClearHistory();
		card.SetOwnership(destination, false);
	}

	public bool CanCardBeSentToDestination(Card3D card)
	{
		return destination.CanGainCard(card);
	}

	public abstract ISortedSourceCardProvider GetSortedCardProvider();

	public override void Cleanup()
	{
		base.Cleanup();
		// Runs after the base cleanup, so the destination is emptied as part of cleaning up this
		// option.
		destination.Cleanup();
	}

	public virtual void RecallDrag()
	{
		destination.RecallDrag();
	}

}
