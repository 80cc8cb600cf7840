/*
 * Counts the cards whose owner tap behaviour is overridden and reports an awaiting selection while
 * any remain.
 */
using AltUnityTester;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Simple listener to just suppress card tap behavior.
/// </summary>
public class OwnerTapSuppressor : IBoardSelectionListener
{
	public bool IsAwaitingSelection { get => numSuppressed > 0; }

	private int numSuppressed;

	public void ReportSelection(Card3D selection)
	{
		//Nothing
	}

	/// <summary>
	/// Each suppress should be paired with one ClearCardTapOverride, since the count only returns
	/// to zero when the calls balance.
	/// </summary>
	public void SuppressOwnerTapBehavior(CardPositioner positioner)
	{
		++numSuppressed;
		positioner.card.OverrideOwnerTapBehavior(this, false);
	}

	public void ClearCardTapOverride(CardPositioner positioner)
	{
		--numSuppressed;
		positioner.card.ClearOwnerTapBehaviorOverride(null);
	}
}
