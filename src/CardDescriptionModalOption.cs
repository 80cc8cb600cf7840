/*
 * Shows one card-effect entry: a title, a description, an up or down arrow, and an optional card
 * preview. A click opens the match's big-card overlay for that card. The overlay is shifted by the
 * side drawer's width so it sits beside the drawer. The container can be hidden while the overlay
 * is open and is shown again when it closes. ToggleFocus moves the tutorial focus here and turns
 * clicks on or off.
 */
using System.Collections;
using LANNOLIX.Extensions;
using LANNOLIX.Progression;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CardDescriptionModalOption : ModalDrawerOption
{
	#region Public Behavior
	/// <summary>
	/// Alpha used when FadeUIForCardInspection fades toward the open state. Fading back always ends
	/// at 1.
	/// </summary>
	[SerializeField]
	float fadeTarget = 0.5f;

	public class CardDescriptionSetupData : ModalOptionSetupData
	{
		public bool isPositive;
		public string fromEntityID;
		public string cardID;
		public string actionSourceID;
		public string titleText;
		public string descriptionText;
		public string optionType;
		public bool hideModalContainerOnInspect;

		public CardDescriptionSetupData(bool isPositive, string entityID, string cardID, string actionSourceID, string TitleText, string DescriptionText, string OptionType, bool HideContainerOnCardInspection = false)
		{
			this.isPositive = isPositive;
			this.fromEntityID = entityID;
			this.cardID = cardID;
			this.actionSourceID = actionSourceID;
			this.titleText = TitleText;
			this.descriptionText = DescriptionText;
			this.optionType = OptionType;
			this.hideModalContainerOnInspect = HideContainerOnCardInspection;
		}

		public override ModalDrawerEntryType EntryType()
		{
			return ModalDrawerEntryType.CardDetails;
		}
	}

	public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
	{
		// Stored before the base setup. ShowOverlayCardInspection later reads it both for the
		// drawer offset and for hiding the container.
		container = parentDrawer;
		base.Setup(parentDrawer, setupData);

		var cardDescriptionSetupData = (CardDescriptionSetupData)setupData;

		// When cardID passes IsNotNullOrEmpty, the card is shown and initialised. Otherwise it is
		// hidden and never given a card ID.
		var showCardButton = cardDescriptionSetupData.cardID.IsNotNullOrEmpty();
		card.gameObject.SetActive(showCardButton);
		if (showCardButton)
			card.Init(cardDescriptionSetupData.cardID);

		cardTitle.text = cardDescriptionSetupData.titleText;
		cardDescription.text = cardDescriptionSetupData.descriptionText;

		positiveArrow.gameObject.SetActive(cardDescriptionSetupData.isPositive);
		negativeArrow.gameObject.SetActive(!cardDescriptionSetupData.isPositive);

		hideContainerOnCardInspection = cardDescriptionSetupData.hideModalContainerOnInspect;
	}

	public override void Cleanup()
	{
		// The card is unloaded before the base cleanup runs.
		card.Unload();
		base.Cleanup();

	}

	public void ShowOverlayCardInspection()
	{
		// blockClick is set by ToggleFocus(false), so clicks are ignored while this entry lacks
		// focus.
		if (blockClick) return;

		if (MonoSingleton<MatchManager>.instance?.bigCardUIOverlay)
		{
			Vector2 offset;
			// For a 400-wide side drawer, the offset is (400, 0) on the right edge and (-400, 0)
			// on the left edge. Any other container gives a zero offset.
			if (container is SideDrawer drawer)
			{
				offset = new Vector2(drawer.SideDrawerWidth, 0);
				if (drawer.CurrentEdge == SideDrawer.AnchorEdge.LEFT)
					offset.x *= -1;
			}
			else
			{
				offset = Vector2.zero;
			}

			System.Action onClosed = null;
			// Only when the flag is set and a container exists is onClosed given a callback that
			// shows the container again. Otherwise null is passed and visibility is untouched.
			if (hideContainerOnCardInspection && container)
			{
				container.SetVisibility(false);
				onClosed = () =>
				{
					container.SetVisibility(true);
				};
			}

			MonoSingleton<MatchManager>.instance?.bigCardUIOverlay.Show(card, offset, onClose: onClosed);
		}
	}

	private IEnumerator FadeUIForCardInspection(bool toOpen)
	{
		float duration = 0.2f;
		float startAlpha = UItoFadeOnBigCardOpen.alpha;
		float endAlpha = toOpen ? fadeTarget : 1f;

		// Steps by smoothDeltaTime. For example, fading from 1 toward a target of 0.5 gives 0.75
		// at time 0.1 of the 0.2 duration. The assignment after the loop makes sure the end alpha
		// is reached even if the last step stops short.
		for (float time = 0; time < duration; time += Time.smoothDeltaTime)
		{
			UItoFadeOnBigCardOpen.alpha = Mathf.Lerp(startAlpha, endAlpha, time / duration);
			yield return null;
		}
		UItoFadeOnBigCardOpen.alpha = endAlpha;

		fadeCo = null;
	}

	/// <summary>
	/// true points the tutorial focus at this transform and allows clicks; false only blocks
	/// clicks.
	/// </summary>
	public override void ToggleFocus(bool state)
    {
        if (state)
            FTUEMatchManager.Instance.SetFocusPosOnUI(transform);

		blockClick = !state;
    }
	#endregion

	#region Private Behavior
	[SerializeField]
	CardUI card;
	[SerializeField]
	TextMeshProUGUI cardTitle;
	[SerializeField]
	TextMeshProUGUI cardDescription;
	[SerializeField]
	Image positiveArrow;
	[SerializeField]
	Image negativeArrow;
	[SerializeField]
	CanvasGroup UItoFadeOnBigCardOpen;

	ModalElementContainer container;

	Coroutine fadeCo;
	bool blockClick;
	bool hideContainerOnCardInspection;
	#endregion
}
