/*
 * A carousel slot that scales its background border to its rect's card-fit scale and stores the
 * visibility the carousel reports. It also moves toward centerOffset as it nears the middle of the
 * scroll.
 */
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;

public class CardSelectionCarouselDestinationSlot : CardSelectionDestinationSlot, ICarouselSlotUpdateListener
{
	[SerializeField] private Vector3 edgeOffset = Vector3.zero;
	[SerializeField] private Vector3 centerOffset = new Vector3(0, 0, -20);
	[SerializeField] private int farthestBackgroundCanvasLayer = 2;
	[SerializeField] private int farthestForegroundCanvasLayer = 100;
	[SerializeField] private Transform bgBorder;

	private bool visible = true;

	public void Setup()
	{
		RectTransform myRectTransform = (RectTransform)transform;
		// A zero-width rect would yield a fit scale from no width, so scaling waits one frame for
		// the rect to be laid out.
		if (myRectTransform.rect.width == 0)
		{
			AnywhereCoroutine.Instance.YieldForFrame(true).ThenExecute(Command.Obtain(myRectTransform, this, delegate (RectTransform rect, CardSelectionCarouselDestinationSlot slot) { slot.ScaleBgToFitRect(rect); }));
		}
		else
		{
			ScaleBgToFitRect(myRectTransform);
		}
	}

	public void ScaleBgToFitRect(RectTransform myRect)
	{
		float fitScale = myRect.GetCardFitScale();
		bgBorder.transform.localScale = new Vector3(fitScale, fitScale, 1);
	}

	public void VisibilityChanged(bool isOn)
	{
		visible = isOn;
	}

	public bool IsVisible()
	{
		return visible;
	}

	public void ScrollPositionChanged(float newValue)
	{
		// Maps 0.5 to 1 and 0 or 1 to 0, so 0.25 gives 0.5, halfway between the two offsets;
		// Vector3.Lerp clamps anything outside that range.
		float normalizedPosAwayFromCenter = 1 - Mathf.Abs((newValue - .5f) / .5f);
		transform.localPosition = Vector3.Lerp(edgeOffset, centerOffset, normalizedPosAwayFromCenter);
	}

	public void PreSlotDeletion()
	{

	}
}
