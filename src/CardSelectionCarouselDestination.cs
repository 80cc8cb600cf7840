/*
 * A selection destination whose slots come from a carousel layout. The layout also centers the
 * first empty slot and pauses or resumes while a card is held. Layout refresh and scroll velocity
 * do nothing here.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardSelectionCarouselDestination : CardSelectionDestination
{
	[SerializeField] private CarouselLayout _carouselLayout;

	protected override List<CardSelectionDestinationSlot> CreateSlots(int numslots)
	{
		return _carouselLayout.SetElementCount(numslots).Select(slot => (CardSelectionDestinationSlot)slot).ToList();
	}

	protected override void ForceUpdateLayout()
	{
	}
	public override void StopAllAutoScrolling()
	{
		_carouselLayout.StopAutoScroll();
	}

	protected override void AutoScrollToNextEmptySlot()
	{
		// FindFirstEmptySlot gives -1 when every slot is filled, and that index goes to the
		// carousel unchanged.
		int emptySlotIndex = FindFirstEmptySlot(0);
		_carouselLayout.ScrollToCenterSlotIndex(emptySlotIndex);
	}

	protected override void EnableScrolling()
	{
		_carouselLayout.Resume();
	}
	protected override void DisableScrolling()
	{
		_carouselLayout.Pause();
	}

	protected override void SetScrollVelocity(float velocity)
	{
	}
}
