/*
 * Collapsible dropdown of series filter buttons. InitializeSeriesSelectionButtons rebuilds one
 * toggle per series plus an "All Expansions" entry, and clicks reach the filter callback through
 * ShowExpansionsForSeries. The panel switches between a closed height read at Start and an open
 * height measured after layout. It resizes itself and the scroll view, turns the arrow and fades
 * the button canvas, either at once or through an animated coroutine, with at most one animation
 * running at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ExpandableSeriesSelector : MonoBehaviour
{

	[Header("Designer Variables")]
	[SerializeField]
	private float transitionDuration = 0.2f;

	[Header("Unity References")]
	[SerializeField]
	private SeriesSelectorButton selectorButton;

	[SerializeField]
	private ToggleGroup selectorToggleGroup;

	[SerializeField]
	private RectTransform seriesSelectionsParentRT;

	[SerializeField]
	private RectTransform scrollView;

	[SerializeField]
	private RectTransform arrowRT;
	
	[SerializeField]
	private CanvasGroup seriesSelectionCanvas;

	[SerializeField]
	private AnimationCurve transitionCurve;


	private Action<ShopPageExpansionData.CardSeries> filterCallback;


	private RectTransform mRect;

	private SeriesSelectorButton[] selectorButtons;
	
	/// <summary>
	/// Starts true so that the Start call to SetSelectionMenuInstantly(false) passes its early
	/// return and really collapses the menu.
	/// </summary>
	private bool isOpen = true;

	/// <summary>
	/// closeHeight is this rect's height at Start; openHeight is the height of the buttons' parent,
	/// measured at the end of the frame after the buttons are rebuilt.
	/// </summary>
	private float closeHeight;
	private float openHeight;

	/// <summary>
	/// Handle of the running animation, or null; any running animation is stopped before a new
	/// transition so that two never drive the same rects.
	/// </summary>
	private Coroutine isAnimating;

	// Use this for initialization
	void Start()
	{
		mRect = GetComponent<RectTransform>();
		closeHeight = mRect.rect.height;

		SetSelectionMenuInstantly(false);
	}

	public void  InitializeSeriesSelectionButtons(List<ExpansionSelection> seriesDataList, Action<ShopPageExpansionData.CardSeries> filterCallback)
	{
		this.filterCallback = filterCallback;

		RectTransform[] buttsTransforms = seriesSelectionsParentRT.GetComponentsInChildren<RectTransform>();
		// Index 0 is the parent's own RectTransform, so starting at 1 destroys only the old
		// buttons below it.
		for (int i = 1; i < buttsTransforms.Length; i++)
		{
			Destroy(buttsTransforms[i].gameObject);
		}

		// One extra slot for the "All Expansions" button at index 0, which passes SERIES_INVALID
		// as its series; series i goes to index i + 1.
		selectorButtons = new SeriesSelectorButton[seriesDataList.Count + 1];

		selectorButtons[0] = Instantiate(selectorButton, seriesSelectionsParentRT.transform);
		selectorButtons[0].Initialize(this, 0, ShopPageExpansionData.CardSeries.SERIES_INVALID, "All Expansions", -1f);

		for (int i = 0; i < seriesDataList.Count; i++)
		{
			
			selectorButtons[i + 1] = Instantiate(selectorButton, seriesSelectionsParentRT.transform);
			selectorButtons[i + 1].Initialize(this, i + 1, seriesDataList[i], UnityEngine.Random.Range(0f, 1f));
		}

		for (int i = 0; i < selectorButtons.Length; i++)
		{
			selectorButtons[i].GetComponent<Toggle>().group = selectorToggleGroup;
		}

		// The "All Expansions" entry starts selected.
		selectorButtons[0].GetComponent<Toggle>().isOn = true;

		LayoutRebuilder.ForceRebuildLayoutImmediate(seriesSelectionsParentRT);

		StartCoroutine(WaitToSetOpenHeight());
	}
	
	private void SetSelectionMenuInstantly(bool toOpen)
	{	
		// The menu is already in the requested state, so there is nothing to stop or set.
		if(isOpen == toOpen)
		{
			return;
		}
		if(isAnimating != null)
		{
			StopCoroutine(isAnimating);
			isAnimating = null;
		}
		
		isOpen = toOpen;
		if(isOpen)
		{
			mRect.SetSizeDeltaY(openHeight);
			// Both here and in the animation, the scroll view's size delta is set to the negative
			// of the selector height.
			scrollView.SetSizeDeltaY(-openHeight);

			arrowRT.eulerAngles = new Vector3(0, 0, 180);

			seriesSelectionCanvas.alpha = 1;
			seriesSelectionCanvas.interactable = true;
			seriesSelectionCanvas.blocksRaycasts = true;
		}
		else
		{
			mRect.SetSizeDeltaY(closeHeight);
			scrollView.SetSizeDeltaY(-closeHeight);

			arrowRT.eulerAngles = new Vector3(0, 0, 0);

			seriesSelectionCanvas.alpha = 0;
			seriesSelectionCanvas.interactable = false;
			seriesSelectionCanvas.blocksRaycasts = false;
		}
	}

	/// <summary>
	/// Waits so that the layoutGroup forces the layout into standard.
	/// So the starting point isn't just an empty object. 
	/// </summary>
	/// <returns></returns>
	IEnumerator WaitToSetOpenHeight()
	{
		yield return new WaitForEndOfFrame();
		openHeight = seriesSelectionsParentRT.sizeDelta.y;
	}

	public void ShowExpansionsForSeries(ShopPageExpansionData.CardSeries seriesFilter)
	{
		this.filterCallback(seriesFilter);
	}

	public void ToggleSelectionMenu()
	{
		// The flag is flipped first because the coroutine reads it to choose its targets; the
		// canvas takes or drops input at once while the alpha fades.
		isOpen = !isOpen;

		if(isAnimating != null)
		{
			StopCoroutine(isAnimating);			
			isAnimating = null;
		}

		isAnimating = StartCoroutine(ToggleSelectionMenuAnim());

		seriesSelectionCanvas.interactable = isOpen;
		seriesSelectionCanvas.blocksRaycasts = isOpen;
	}

	private IEnumerator ToggleSelectionMenuAnim()
	{
		// Starts from the current values, so a toggle made mid-animation turns back from wherever
		// the rects are.
		float startSDY = mRect.sizeDelta.y;
		float endSDY = isOpen ? openHeight : closeHeight;

		float arrowRotStart = arrowRT.eulerAngles.z;
		float arrowRotEnd = isOpen ? 0 : 180;
		
		float scrollViewStartSDY = scrollView.sizeDelta.y;
		float scrollViewEndSDY = -endSDY;

		float startCanvasA = seriesSelectionCanvas.alpha;
		float endCanvasA = isOpen ? 1 : 0;

		float t = 0;
		// Heights follow transitionCurve while the arrow and alpha move linearly; with a 0.2
		// duration, at i = 0.1 the arrow and alpha are halfway. A duration of zero or less skips
		// the loop, and the end values below are applied at once.
		for (float i = 0; i < transitionDuration; i += Time.smoothDeltaTime)
		{
			t = transitionCurve.Evaluate(i / transitionDuration);
			
			mRect.SetSizeDeltaY(Mathf.Lerp(startSDY, endSDY, t));
			scrollView.SetSizeDeltaY(Mathf.Lerp(scrollViewStartSDY, scrollViewEndSDY, t));
			arrowRT.eulerAngles = new Vector3(0, 0, Mathf.Lerp(arrowRotStart, arrowRotEnd, i / transitionDuration));
			seriesSelectionCanvas.alpha = Mathf.Lerp(startCanvasA, endCanvasA, i / transitionDuration);

			yield return null;
		}
		// Snaps to the exact end values, because the loop stops before the fraction reaches 1.
		mRect.SetSizeDeltaY(endSDY);
		scrollView.SetSizeDeltaY(scrollViewEndSDY);
		arrowRT.eulerAngles = new Vector3(0, 0, arrowRotEnd);
		seriesSelectionCanvas.alpha = endCanvasA;
		isAnimating = null;
	}
}
