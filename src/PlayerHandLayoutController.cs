/*
 * Lays out the fanned player hand and picks the layout asset from the HandFanController's current
 * hand state through a serialized state-to-asset map. It keeps a count of cards and reports each
 * add or remove, with the expected slot count, to the fan controller's UI. Changing hand state
 * ends every layout, then initializes and applies the current one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerHandLayoutController : HandLayoutController
{
	[SerializeField] 
	private HandState2HandLayoutAssetMap layoutAssets = new HandState2HandLayoutAssetMap();

	protected override IEnumerable<HandLayoutAsset> AllLayoutAssets => layoutAssets.Values.OfType<HandLayoutAsset>();
	/// <summary>
	/// Requires handController to be a HandFanController; the asset is looked up again on every
	/// access.
	/// </summary>
	public override HandLayoutAsset CurrLayout => GetLayoutForState( ( (HandFanController)handController ).currHandState );

	public int numberOfCards { get; private set; }

	public HandFanController.HandState CurrentState => ( (HandFanController)handController ).currHandState;

	protected override bool IsTrueHand => true;
	
	public HandLayoutAsset GetLayoutForState( HandFanController.HandState state )
	{
		return layoutAssets[state];
	}

	public void SetFilter( HandFanController.FilterType filterType )
	{
		CurrLayout.SetFilter( filterType );
	}

	public void PlaceCard( Card3D card3D )
	{
		foreach( HandCardSlot slot in slots )
		{
			slot.ReturnCard( card3D );
		}
	}

	public void UpdateHandState()
	{
		// Every asset is ended before the current one initializes, so a layout left from the
		// previous state stops acting on the slots.
		foreach( HandLayoutAsset asset in layoutAssets.Values.OfType<HandLayoutAsset>() )
		{
			asset.EndLayout();
		}
		CurrLayout.InitializeSlots( slots );
		CurrLayout.ApplyLayout( slots );
	}

	public void CollapseSlots()
	{
		foreach( HandCardSlot slot in slots )
		{
			slot.Collapse();
		}
	}

	/// <summary>
	/// Refresh serves as the reverse of Collapse.
	/// </summary>
	public void ExpandSlots()
	{
		foreach( HandCardSlot slot in slots )
		{
			slot.Refresh();
		}
	}

	protected override void OnCardAdded( Card3D addedCard )
	{
		numberOfCards++;
		// Adds one when WillCardRequireNewSlot finds no reusable slot; four slots and no stackable
		// match give 5.
		var expectedHandSize = slots.Count;
		if (WillCardRequireNewSlot(addedCard))
		{
			expectedHandSize += 1;
		}

		if( handController is HandFanController hfc )
		{
			hfc.ui.TrackCardChange( addedCard, true, numberOfCards, expectedHandSize);
		}
	}

	protected override void OnCardRemoved( Card3D removedCard )
	{
		numberOfCards--;

		if( handController is HandFanController hfc )
		{
			// By now RemoveCard has already dropped an emptied slot, so slots.Count is the size
			// after removal.
			hfc.ui.TrackCardChange( removedCard, false, numberOfCards, slots.Count );
		}
	}


	
}
