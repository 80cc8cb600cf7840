/*
 * Keeps the list of slots that hold a hand's cards and hands their placement to a HandLayoutAsset
 * supplied by the subclass. GetMoverForCard finds or creates the slot for an arriving card, adds
 * the card, then sorts and lays out the slots; RemoveCard drops a slot once it is empty. Awake
 * gives every layout asset this controller, and Start lets the current layout set up the initial
 * slots. Subclasses react through OnCardAdded and OnCardRemoved. The padding methods shrink the
 * boundary rect and keep its first size so it can be restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Decorators;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using LANNOLIX.Collections;
using LANNOLIX.Collections.Reorderable;

[Serializable]
public class HandState2HandLayoutAssetMap : ReorderableDictionary<HandFanController.HandState, HandLayoutAsset, HandState2HandLayoutAssetMap.Kvp>
{
	public override HandFanController.HandState GetUniqueKey(HandFanController.HandState duplicateKey)
	{
		// Resolves a duplicate key by taking the next enum value; a duplicated state with
		// underlying value 2 becomes 3, which need not be a named state.
		return duplicateKey + 1;
	}

	#region Nested Kvp

	[Serializable]
	public class Kvp : BKvp
	{
	}

	#endregion
}

public abstract class HandLayoutController : MonoBehaviour
{
	[Header("Templates")]
	[SerializeField]
	protected HandCardSlot slotTemplate;
	[Header("References")]
	[FormerlySerializedAs("controller")]
	[SerializeField]
	public HandController handController;
	[FormerlySerializedAs("cardHolder")]
	public Transform slotParent;
	[SerializeField]
	protected bool prohibitStacking;
	[SerializeField] 
	private RectTransform boundaryRect;

	/// <summary>
	/// Set on the first padding override so the original rect values are captured only once,
	/// however many overrides follow.
	/// </summary>
	private bool isPaddingOverwritten;
	private Vector2 initialSizeDelta;
	private Vector2 initialAnchoredPos;

	public abstract HandLayoutAsset CurrLayout { get; }
    protected abstract IEnumerable<HandLayoutAsset> AllLayoutAssets { get; }
	public RectTransform BoundaryRect => boundaryRect;

	protected List<HandCardSlot> slots = new List<HandCardSlot>();
	public IEnumerable<HandCardSlot> HandSlots => slots;
	public bool ProhibitStacking => prohibitStacking;
	protected virtual bool IsTrueHand => false;

	void Awake()
	{
		foreach( HandLayoutAsset asset in AllLayoutAssets )
		{
			asset.AssignDependencies( this, transform );
		}
	}

	void Start()
	{
		// CurrLayout may be null here, and then slots are left as they are.
		CurrLayout?.InitializeSlots( slots );
	}

	public void ForceUpdateSorting()
	{
		// Uses the slots' default ordering, the same sort GetMoverForCard applies for the local
		// player.
		slots.Sort();
		CurrLayout.ApplyLayout( slots );
	}

	public void RefreshAllSlots()
	{
		foreach( HandCardSlot slot in slots )
		{
			slot.Refresh();
		}
	}

	public virtual CardMover GetMoverForCard( Card3D card )
	{
		HandCardSlot slot = null;
		// For the local player with stacking allowed, the loop has no break, so the last empty or
		// non-full duplicate slot wins. With an empty slot at index 1 and a stackable duplicate at
		// index 3, index 3 is chosen.
		if( card.cardInfo != null && handController.playerID == PlayerID.LOCAL && !prohibitStacking )
		{
			foreach( HandCardSlot s in slots )
			{
				if( s.IsSlotEmpty() || ( s.IsCardDuplicate( card ) && !s.IsSlotFull() ) )
				{
					slot = s;
				}
			}
		}
        else if (prohibitStacking)
        {
            // Generate a new slot every time, basically
            foreach (HandCardSlot s in slots)
            {
                // With stacking prohibited, only a slot already holding this exact card is reused.
                // It returns early, without AddCard, sorting or layout.
                if (!s.IsSlotEmpty() && s.DoesSlotContainCard(card))
                {
                    return s;
                }
            }
		}
		// Reached when no slot qualified, and also for every card of a non-local player while
		// stacking is allowed.
		if( slot == null )
		{
			slot = Instantiate( slotTemplate, slotParent );
			slot.SetRealHandSlotFlag( IsTrueHand );
			// Uses the count before the Add, so suffixes start at _0.
			slot.name += string.Format( "_{0}", slots.Count );
			handController.ConfigureNewHandSlot( slot );
			CurrLayout.InitializeAddedSlot( slot );
			slots.Add( slot );
		}
		slot.AddCard( card );

		// Only the local player's hand is re-sorted; other hands keep insertion order.
		if( handController.playerID == PlayerID.LOCAL && slots.Count > 1 )
		{
			slots.Sort();
		}
		CurrLayout.ApplyLayout( slots );
		CurrLayout.ScrollTo( slot );

		return slot;
	}
    
    /// <summary>
    /// Mirrors the slot choice in GetMoverForCard without changing anything, so callers can predict
    /// the slot count before placement. Non-local hands that allow stacking always report true.
    /// </summary>
    protected bool WillCardRequireNewSlot(Card3D card)
    {
	    // Duplicated logic from above
        if (handController.playerID == PlayerID.LOCAL && !prohibitStacking)
        {
	        return slots.Find(slot => slot.IsSlotEmpty() || ( slot.IsCardDuplicate( card ) && !slot.IsSlotFull() ) ) == null;
        }
        if (prohibitStacking)
        {
	        return slots.Find( slot => !slot.IsSlotEmpty() && slot.DoesSlotContainCard( card )) == null;
        }
        return true;
    }

	public HandCardSlot FindExistingSlotForCard( Card3D card )
	{
		foreach( HandCardSlot slot in slots )
		{
			if( slot.DoesSlotContainCard( card ) )
			{
				return slot;
			}
		}
		return null;
	}

	public void AddCard( Card3D card )
	{
		// Local cards without cardInfo are ignored entirely, so OnCardAdded does not run for them.
		if( handController.playerID == PlayerID.LOCAL && card.cardInfo == null )
		{
			return;
		}
		// Only cards in the local player's hand can be interacted with.
		card.interactions.canInteract = handController.playerID == PlayerID.LOCAL;
		OnCardAdded( card );
	}

	public void SetHandRegionPadding(float leftPadding, float rightPadding)
	{
		if(boundaryRect != null)
		{
			if(!isPaddingOverwritten)
			{
				initialAnchoredPos = boundaryRect.anchoredPosition;
				initialSizeDelta = boundaryRect.sizeDelta;
			}

			isPaddingOverwritten = true;

			// Negative paddings are treated like positive ones.
			leftPadding = Mathf.Abs(leftPadding);
			rightPadding = Mathf.Abs(rightPadding);

			// sizeDelta.x is replaced, not offset from the original; left 0 and right 500 give
			// -500 width and an anchored x of -250, so with a centred pivot the left edge stays
			// and the right edge moves in by 500.
			float boundaryWidth = -(leftPadding + rightPadding);
			float boundaryXAnchorPos = (leftPadding - rightPadding) / 2;

			boundaryRect.SetAnchoredPosX(boundaryXAnchorPos);
			boundaryRect.SetSizeDeltaX(boundaryWidth);

			CurrLayout.RefreshLayout();
		}
	}

	public void ResetHandRegionPadding()
	{
		// isPaddingOverwritten is only set while boundaryRect exists, so no null check is needed
		// after this return.
		if(!isPaddingOverwritten)
			return;

		boundaryRect.anchoredPosition = initialAnchoredPos;
		boundaryRect.sizeDelta = initialSizeDelta;

		isPaddingOverwritten = false;

		CurrLayout.RefreshLayout();
	}

	public void RemoveCard( Card3D card )
	{
		HandCardSlot slot = FindExistingSlotForCard( card );
		// Counts change only when the slot actually removed the card; an emptied slot leaves the
		// list and the rest are laid out again before the subclass hook runs.
		if( slot != null && slot.RemoveCard( card ) )
		{
			if( slot.NumCardsInSlot <= 0 )
			{
				slots.Remove( slot );
				CurrLayout.ApplyLayout( slots );
			}
			OnCardRemoved( card );
		}
	}

	protected abstract void OnCardAdded( Card3D addedCard );
	protected abstract void OnCardRemoved( Card3D removedCard );
}
