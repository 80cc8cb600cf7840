/*
 * Base for card owners whose cards can be picked up by dragging. Sealed gain and lose overrides
 * run the base logic and hook the card view's drag status to this owner's pickup handler, or clear
 * it. A lost card with reveal set goes through the reveal mover, and the subclass result hook runs
 * last. Pickup checks and callbacks come from the abstract members.
 */
using UnityEngine;

public abstract class SelectionCardOwner : BaseCardOwner
{
	/// <summary>
	/// Drag distance passed to the pickup handler as its threshold.
	/// </summary>
	protected const float dragThreshold = 50f;

	protected CardPickupHandler pickupHandler { get; private set; }

	public sealed override void OnGainOwnership(OwnerData data, bool gainedFromDrop = false)
	{
		base.OnGainOwnership(data, gainedFromDrop);
		// pickupHandler is null until SetPickupHandler runs, so cards gained earlier get a null
		// provider.
		data.card.view.SetDragStatusProvider(pickupHandler);
		ProcessCardGainedResult(data, gainedFromDrop);
	}

	public sealed override void OnLoseOwnership(OwnerData data, bool droppingCard = false, bool reveal = false)
	{
		base.OnLoseOwnership(data, droppingCard, reveal);
		data.card.view.SetDragStatusProvider(null);
		if (reveal)
		{
			SendCardThroughRevealMover(data.card);
		}
		ProcessCardLostResult(data, droppingCard, reveal);
	}

	/// <summary>
	/// Creates the handler once and later reconfigures that same instance, so card views already
	/// holding it keep a live reference.
	/// </summary>
	protected void SetPickupHandler(BaseCardDrag dragger, BaseCardDrag.AllowedDragDirection pickupDirection, bool shakeOnFailure = false)
	{
		if (pickupHandler == null)
		{
			pickupHandler = new CardPickupHandler(dragger, pickupDirection, dragThreshold, IsPickupAllowed, shakeOnFailure, OnCardPickup, OnNonPickupDrag);
		}
		else
		{
			pickupHandler.Reconfigure(dragger, pickupDirection, dragThreshold, IsPickupAllowed, shakeOnFailure, OnCardPickup, OnNonPickupDrag);
		}
	}

	protected abstract void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop = false);

	protected abstract void ProcessCardLostResult(OwnerData data, bool droppingCard = false, bool reveal = false);

	protected abstract bool IsPickupAllowed(Card3D card);

	protected abstract void OnCardPickup(Card3D pickedUpCard);

	protected abstract void OnNonPickupDrag(Vector2 dragFrameDelta, Vector2 totalDragVector);
}
