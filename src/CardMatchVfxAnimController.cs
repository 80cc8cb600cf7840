/*
 * Drives the card match feedback. One animator shows the match or no-match outcome with a
 * localized message, and per-card highlight effects are instantiated onto card UIs.
 * PlayCardMatchOutcomeVfx is a coroutine that yields until MarkAnimationComplete or CleanupAll
 * clears its flag. CleanupAll destroys the highlights and resets the outcome animator to its
 * disabled state, ending the sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class CardMatchVfxAnimController : MonoBehaviour
{
	static readonly string noMatchLocID = "card_match_not_found";
	static readonly string foundMatchLocID = "card_match_found";

	/// <summary>
	/// These values reflect the respective states in the associated animator, for the variable <see cref="outcomeAnimKeyName"/>.
	/// </summary>
	public enum Outcome
	{
		Disabled = -1,
		NoMatches = 0,
		MatchFound = 1,
	}

	/// <summary>
	/// These values reflect the respective states in the associated animator, for the variable <see cref="highlightAnimKeyName"/>.
	/// </summary>
	public enum HighlightMode
	{
		Disabled = -1,
		EnableToIdle = 0,
		EnableWithBurst = 1,
	}

	[Header("Outcome Feedback")]
	[SerializeField] string outcomeAnimKeyName;
	[SerializeField] [FormerlySerializedAs("anim")] Animator outcomeFeedbackAnim;
	[SerializeField] [FormerlySerializedAs("cardMatchStatusMessage")] LANNOLIX.Localization.LocText cardMatchOutcomeMessage;
	[SerializeField] CanvasGroup outcomeFeedbackVisibilityController;
	/// <summary>
	/// Set when an outcome animation starts; the playing coroutine yields each frame while it is
	/// true.
	/// </summary>
	bool isInMidstOfAnimation;

	[Header("Card UI Highlights")]
	[SerializeField] Animator highlightVfxControllerPrefab;
	[SerializeField] string highlightAnimKeyName;
	/// <summary>
	/// Highlight instances owned by this component. They are destroyed and the list cleared before
	/// new ones are attached, and again in CleanupAll.
	/// </summary>
	List<Animator> activeHighlights = new List<Animator>();

    public bool IsCardMatchSequenceActive { get; private set; }

	public IEnumerator PlayCardMatchOutcomeVfx(Outcome cardMatchOutcome)
	{
        IsCardMatchSequenceActive = true;

        cardMatchOutcomeMessage.SetTextByID(cardMatchOutcome == Outcome.MatchFound ? foundMatchLocID : noMatchLocID);

        isInMidstOfAnimation = true;
		// The enum's integer goes straight to the animator; for example, MatchFound sets the
		// parameter to 1.
		outcomeFeedbackAnim.SetInteger(outcomeAnimKeyName, (int)cardMatchOutcome);
		while (isInMidstOfAnimation)
			yield return null;
	}

	public void TriggerCardMatchFoundSFX()
	{
		MatchAudioCollection.instance.Play(MatchAudioCollection.instance.cardsMatch);
	}

	public void TriggerCardMatchNotFoundSFX()
	{
		MatchAudioCollection.instance.Play(MatchAudioCollection.instance.cardsNoMatch);
	}

	public void AttachCardMatchHighlights(IEnumerable<CardUI> cards, HighlightMode mode)
	{
		// Earlier highlights are removed first, so only the latest set of cards is highlighted.
		CleanupCardUiHighlights();

		foreach (var card in cards)
		{
			var vfx = Instantiate(highlightVfxControllerPrefab);
			card.AttachVFX(vfx.transform);
			activeHighlights.Add(vfx);
			vfx.SetInteger(highlightAnimKeyName, (int)mode);
		}
	}

	public void SetHighlightVisibility(bool isVisible)
	{
		foreach (var vfx in activeHighlights)
		{
			vfx.gameObject.SetActive(isVisible);
			if (isVisible)
			{
				// Re-shown highlights are set to 0 (EnableToIdle) rather than the mode they were
				// attached with.
				vfx.SetInteger(highlightAnimKeyName, 0);
			}
		}

		// Also fades the outcome feedback in or out along with the highlights.
		outcomeFeedbackVisibilityController.alpha = isVisible ? 1f : 0f;
	}
	
	/// <summary>
	/// By calling this, this means that you are ending the Card Match process and will need to call <see cref="PlayCardMatchOutcomeVfx(Outcome)"/>
	/// again in order to show the outcomes.
	/// </summary>
	public void CleanupAll()
	{
		CleanupCardUiHighlights();
		DismissCardMatchOutcomeVfx();
		isInMidstOfAnimation = false;
        IsCardMatchSequenceActive = false;
	}

	void CleanupCardUiHighlights()
	{
		foreach (var highlight in activeHighlights)
		{
			Destroy(highlight.gameObject);
		}
		activeHighlights.Clear();
	}

	void DismissCardMatchOutcomeVfx()
	{
		outcomeFeedbackAnim.SetInteger(outcomeAnimKeyName, (int)Outcome.Disabled);
	}

	public void MarkAnimationComplete()
	{
		isInMidstOfAnimation = false;
	}

	public static Outcome GetCardMatchOutcome(IReadOnlyList<MatchLogic.RevealCardsModification.MatchRevealGroup> revealGroups)
	{
		// Returns MatchFound if any reveal group has at least one highlighted entity. For example,
		// counts 0, 0, 2 give MatchFound, and an empty list gives NoMatches.
		foreach (var revealGroup in revealGroups)
		{
			if (revealGroup.HighlightedCardEntities.Count > 0)
			{
				return Outcome.MatchFound;
			}
		}

		return Outcome.NoMatches;
	}
}
