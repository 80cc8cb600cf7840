/*
 * Shows one card enlarged for inspection. Show moves the card to a large mover, marks it as
 * inspecting, suppresses its selection highlight and loads its high-res illustration. Closing
 * reverses those steps and returns the card to its previous mover. When opened from a hand slot,
 * the slot and card are remembered, so the slot is deselected on close or when another slot
 * replaces it.
 */
using System;
using System.Collections;
using UnityEngine;

public class CardInspectionMenu : BattleMenu, ICardInspectionOverlay
{
	[SerializeField] AnimatedSetActive activeSetter = null;
	[SerializeField] CardMover largeCardMover = null;
	[SerializeField] CanvasGroup mCanvasGroup;

	Card3D currentCard = null;
	Card3D selectedCard = null;
	Transform lastSlot = null;

	public Action onMenuClose;

	public void Show(Card3D card)
	{
		// Returns before any state changes while the tutorial manager blocks inspection.
		if (FTUEMatchManager.Instance.blockInspection) return;

		MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.cardBigCardViewIn);
		// The panel accepts input only after DelayInteractability's 0.55 second wait.
		mCanvasGroup.interactable = false;
		currentCard = card;
		currentCard.view.suppressSelectionHighlight = true;
		currentCard.view.ReEvaluateSelectionHighlights();

		activeSetter.Show();

		card.positioner.SetMover(largeCardMover);
		card.view.AddHighlight(HighlightView.HighlightState.INSPECTING);
		StartCoroutine(DelayInteractability(.55f));
		LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(currentCard.view.graphic.UseHighResIllustration(true));
		Open();
	}

	public void Show(Card3D card, Transform newLastSlot)
	{
		if (FTUEMatchManager.Instance.blockInspection) return;

		// Switching to a different slot while a card is shown deselects the old slot, along with
		// the card selected before.
		if (currentCard && lastSlot && lastSlot != newLastSlot)
		{
			LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CardPresetAnimations.DeSelectHandSlot(lastSlot, selectedCard));
		}

		selectedCard = card;
		lastSlot = newLastSlot;
		Show(card);
	}

	public bool IsShowingCard(Card3D card) { return currentCard == card; }

	public bool IsOpen() => isOpen;

	public override void OnClose(BattleMenu NextMenu)
	{
		// Expects currentCard to be set by Show, because it is used here without a null check.
		LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(currentCard.view.graphic.UseHighResIllustration(false));
		currentCard.positioner.StopAllAnimations();
		currentCard.positioner.GoToPreviousMover(false);
		currentCard.view.suppressSelectionHighlight = false;
		currentCard.view.ReEvaluateSelectionHighlights();

		activeSetter.Hide();

		onMenuClose?.Invoke();

		if (lastSlot)
		{
			LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CardPresetAnimations.DeSelectHandSlot(lastSlot, selectedCard));
		}
		lastSlot = null;

		currentCard = null;
	}

	IEnumerator DelayInteractability(float duration)
	{
		yield return new WaitForSeconds(duration);
		mCanvasGroup.interactable = true;
	}
}
