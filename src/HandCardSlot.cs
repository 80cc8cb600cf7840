/*
 * Keeps a stack of Card3D objects in one hand slot and lays them out as a small pile under
 * cardsHolder, with a count badge when two or more cards are stacked. Cards join through AddCard,
 * which keeps the list sorted. They get their offsets when the CardMover base calls MoverStart or
 * QueueInstantAnimToFinalPosition, and Refresh and MoverEnd lay them out again without animation.
 * Removing the last card destroys the slot's GameObject. Press, lift and invalid-selection
 * feedback run as coroutines, and their stored handles keep the runs from overlapping.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LANNOLIX.Configuration;
using UnityEngine;

public class HandCardSlot : CardMover, IComparable<HandCardSlot>, ICardInteractionAnimationTrigger,
	IHoverInspectionRegionProvider
{
	[HeaderAttribute("Variables")]
	[SerializeField] private Vector3 spacing = new(1f, 1f, 1f);

	[SerializeField]
	private int maxNumberOfCards = 4;

	[SerializeField]
	private float animationDuration = 0.5f;

	[SerializeField]
	private int handLayer = 9;

	[SerializeField]
	private float hoverFeedbackDuration = 0.1f;

	[SerializeField]
	private Vector3 liftedLocalPosOffset = Vector3.up;

	[SerializeField]
	private Vector3 hoverInspectionLocalSpaceOffset = Vector2.up;

	public override bool IsRootMoverForRealOwner
	{
		get
		{
			return isSlotForRealHand;
		}
	}

	public bool RemoveCard(Card3D card)
	{
		// An empty slot, or a card that is not in this slot, returns false and changes nothing.
		if (cards.Count == 0 || !cards.Contains(card))
		{
			return false;
		}
		cards.Remove(card);
		card.view.blockedHighlight = false;
		// When the last card leaves, the slot tears itself down. The leaving card is detached from
		// cardsHolder and its queued animations for this mover type are dropped, because Destroy
		// would also destroy anything still parented under the holder.
		if (cards.Count == 0)
		{
			card.positioner.ClearHistory();
			if (card.transform.parent == cardsHolder)
			{
				card.positioner.SetParent(null, true);
			}
			card.positioner.ClearUpcomingQueuedAnimationForMoverType(this.Type);
			// Any other children still under cardsHolder are unparented for the same reason before
			// the slot is destroyed.
			if (cardsHolder.childCount > 0)
			{
				List<Transform> strayChildren = new List<Transform>();
				List<SimpleMessageModalOption.SimpleMessageSetupData> dataForModalMessageDescription = new List<SimpleMessageModalOption.SimpleMessageSetupData>();
				foreach (Transform item in cardsHolder)
				{
					string message = string.Format("CardsHolder is still the parent of {0}:{1}:", item.name, item.GetInstanceID());
					strayChildren.Add(item);
					dataForModalMessageDescription.Add(new SimpleMessageModalOption.SimpleMessageSetupData(message, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText));
				}
				foreach (Transform child in strayChildren)
				{
					child.SetParent(null);
				}
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			Refresh();
			this.SetCount(cards.Count);
		}
		return true;
	}

	public void ReturnCard(Card3D card)
	{
		Refresh();
	}

	/// <summary>
	/// An empty slot, or one whose first card is a damage card, never counts as a duplicate.
	/// Otherwise the archetype ID of the first card decides.
	/// </summary>
	public bool IsCardDuplicate(Card3D card)
	{
		return cards.Count > 0 && 
			!(cards[0].cardInfo == null) && 
			!cards[0].IsDamage && 
				cards[0].cardDataRow.ArchetypeID == card.cardDataRow.ArchetypeID;
	}

	public bool IsSlotEmpty()
	{
		return this.cards.Count == 0;
	}

	/// <summary>
	/// Energy slots never report full. Other slots are full at maxNumberOfCards, which defaults to
	/// 4.
	/// </summary>
	public bool IsSlotFull()
	{
		return type != HandFanController.FilterType.ENERGY && cards.Count >= maxNumberOfCards;
	}

	public bool DoesSlotContainCard(Card3D card)
	{
		return this.cards.Contains(card);
	}

	public bool DoesSlotContainCardEntityID(string entityID)
	{
		return this.cards.Any((Card3D card) => card.entityID.Equals(entityID));
	}

	/// <summary>
	/// The type is taken from the first card only. The trainer check comes before the format check,
	/// so a trainer card reports TRAINER whatever its format.
	/// </summary>
	public HandFanController.FilterType type
	{
		get
		{
			if (cards.Count == 0)
			{
				return HandFanController.FilterType.NONE;
			}
			if (!(cards[0] != null) || !(cards[0].cardInfo != null))
			{
				return HandFanController.FilterType.NONE;
			}
			CardFormat cardFormat = cards[0].cardInfo.cardFormat;
			if (cards[0].isTrainer)
			{
				return HandFanController.FilterType.TRAINER;
			}
			if (cardFormat == CardFormat.POK)
			{
				return HandFanController.FilterType.DALDEDOR;
			}
			if (cardFormat == CardFormat.ENG || cardFormat == CardFormat.ACE)
			{
				return HandFanController.FilterType.ENERGY;
			}
			return HandFanController.FilterType.NONE;
		}
	}

	/// <summary>
	/// The badge shows only for two or more cards while the slot is not collapsed. A trigger fires
	/// only when the count changes and stays above one. For example, 3 to 2 fires Decrease, while 2
	/// to 1 fires nothing and hides the badge.
	/// </summary>
	private void SetCount(int count)
    {
        countGO.SetActive(count > 1 && !collapsed);
        this.countTxt.text = count.ToString();
        if (this.currCount != count && count > 1 && countAnim && countAnim.gameObject.activeInHierarchy)
        {
            countAnim.SetTrigger(currCount > count ? DecreaseAnimTriggerKey : IncreaseAnimTriggerKey);
        }
        currCount = count;
    }

    public void AddCard(Card3D newCard)
	{
		if (!cards.Contains(newCard))
		{
			// Sorting uses Card3D's own ordering, so a card's position in the pile depends on that
			// order, not on when it was added.
			cards.Add(newCard);
			cards.Sort();
		}
	}

	public Card3D GetTopCard()
	{
		return cards.LastOrDefault();
	}

	public Card3D GetBottomCard()
	{
		return cards.FirstOrDefault();
	}

	protected override void MoverStart(CardPositioner positioner)
	{
		base.MoverStart(positioner);
		// Passing the positioner selects the animated path of UpdateTransforms.
		this.UpdateTransforms(positioner);
		if (positioner.card)
		{
			positioner.card.view.HidePrizeIndex();
		}
	}

	/// <summary>
	/// Walking the list, i runs from Count-1 down to 0, so the last card gets zero offset. With
	/// spacing (1,1,d) and two visual cards, i=1 gives (1,1,d) and i=3 gives (1,1,3d): beyond the
	/// visual limit only depth keeps growing.
	/// </summary>
	private void UpdateTransforms(CardPositioner newlyMoved = null)
	{
		collapsed = false;
		int i = cards.Count - 1;
		spacing.z = Card3D.cardDepth;
		bool animateMove = newlyMoved != null;
		foreach (Card3D card3D in cards)
		{
			Vector3 offset;
			if (i >= maxNumberOfVisualCards)
			{
				float depth = i * spacing.z;
				offset = (maxNumberOfVisualCards - 1) * spacing;
				offset.z = depth;
			}
			else
			{
				offset = i * spacing;
			}
			if (animateMove)
			{
				CardReparentAnimation reparentAnim = new CardReparentAnimation(cardsHolder, true);
				CardAnimTimed cardAnimTimed = new CardAnimTimed(0f, Space.Self, offset);
				cardAnimTimed.easeType = Ease.Linear;
				// Only the card at offset zero gets the completion callback, so the badge updates
				// once after the pile settles.
				if (i == 0)
				{
					cardAnimTimed.OnComplete = (Action<CardTransformAnimation, CardPositioner>)Delegate.Combine(cardAnimTimed.OnComplete, new Action<CardTransformAnimation, CardPositioner>(this.OnCardAnimationComplete));
				}
				// If the card's previous mover type has no sequence registered here, it is first
				// switched to BIG view and reparented, and the move then takes 0.3 s and ends on
				// handLayer.
				if (!base.HasSequence(newlyMoved.LastMoverType))
				{
					cardAnimTimed.durationInSeconds = 0.3f;
					cardAnimTimed.endingLayer = handLayer;
					card3D.positioner.QueueAnimation(new CardAnimViewTransition(CardViewMode.BIG, true, true), this);
					card3D.positioner.QueueAnimation(reparentAnim, this);
				}
				card3D.positioner.QueueAnimation(cardAnimTimed, this);
				if (privatizeCardsOnSettle)
				{
					card3D.positioner.QueueAnimation(new CardAnimEventTrigger(new CardAnimEventTrigger.CardAnimEvent(this.CleanupCardOnSettle), true), this);
				}
			}
			else
			{
				// Without animation, each card's offset is queued directly and the badge is set on
				// every pass.
				card3D.positioner.QueueAnimation(new CardAnimTimed(0f, Space.Self, offset), this);
				this.SetCount(NumCardsInSlot);
			}
			// Only the card at zero offset stays interactable, and only the first card in the list
			// keeps its highlight.
			card3D.interactions.canInteract = (i == 0);
			card3D.view.blockedHighlight = (i < cards.Count - 1);
			i--;
		}
	}

	private void CleanupCardOnSettle(CardPositioner positioner)
	{
		// The board position is chosen by whether the local client is player 1.
		positioner.card.Privatize(NetworkMatchController.isPlayer1 ? MatchLogic.BoardPos.LocalHand : MatchLogic.BoardPos.RemoteHand);
	}

	private void OnCardAnimationComplete(CardTransformAnimation arg1, CardPositioner arg2)
	{
		this.SetCount(NumCardsInSlot);
	}

	private void Awake()
	{
		// initScale is cached for the press and un-press animations. SetCount(0) hides the badge
		// and sets currCount.
		countAnim = countGO.GetComponent<Animator>();
		this.initScale = transform.localScale;
		this.SetCount(0);
	}

	public override void MoverEnd(CardPositioner positioner)
	{
		Refresh();
		this.SetCount(cards.Count);
		// The leaving card's collider is restored here because ModifyCardColliders may have
		// resized it.
		positioner.card.interactions.ResetColliderSize();
		base.MoverEnd(positioner);
	}

	public int NumCardsInSlot
	{
		get
		{
			return cards.Count;
		}
	}

	public IEnumerable<Card3D> CardsInSlot
	{
		get
		{
			return cards;
		}
	}

	public override void Refresh()
	{
		this.UpdateTransforms(null);
	}

	public void Collapse()
	{
		// collapsed keeps the badge hidden until the next UpdateTransforms clears the flag.
		this.collapsed = true;
		this.countGO.SetActive(false);
		foreach (Card3D card3D in this.cards)
		{
			card3D.positioner.SetLocalTransform(Vector3.zero, Quaternion.identity, Vector3.one);
		}
	}

	public void SetTransform(Vector3 pos, Quaternion rot, Vector3 scale)
	{
		// The target position is stored as the neutral position that the lift routine offsets
		// from. Position and scale tween, while rotation is set at once.
		this.neutralSlotPosition = pos;
		this.transform.DOLocalMove(pos, animationDuration, false);
		this.transform.localRotation = rot;
		this.transform.DOScale(scale, animationDuration);
	}

	/// <summary>
	/// A non-empty slot sorts before an empty one, and an empty slot always returns 1. Two damage
	/// slots order by current tens damage, higher first. Any other pair uses the negated
	/// CardSorting result.
	/// </summary>
	public int CompareTo(HandCardSlot other)
	{
		if (cards.Count > 0 && other.cards.Count > 0)
		{
			if (cards[0].IsDamage && other.cards[0].IsDamage)
			{
				return other.cards[0].health.GetCurrentTensDamage().CompareTo(cards[0].health.GetCurrentTensDamage());
			}
		}
		else
		{
			if (cards.Count <= 0)
			{
				return 1;
			}
			return -1;
		}
		return CardSorting.CompareSort(cards[0], other.cards[0]) * -1;
	}

	public void SetRealHandSlotFlag(bool isRealHandSlot)
	{
		this.isSlotForRealHand = isRealHandSlot;
	}

	public void CardPressed(Card3D card)
	{
		// isPressed is set before the early return, so InvalidSelection still sees the press even
		// when no new animation starts.
		isPressed = true;
		if (this.positionAdjustmentRoutine != null || this.scaleAdjustmentRoutine != null)
		{
			return;
		}
		this.scaleAdjustmentRoutine = base.StartCoroutine(CardPresetAnimations.SlotIsPressedAnim(this.cardsHolder, this.initScale, new System.Action(this.ClearScaleAdjustmentRoutine)));
		cardsHolder.transform.localPosition = Vector3.zero;
	}

	public void CardUnPressed(Card3D card)
	{
		if (this.scaleAdjustmentRoutine != null)
		{
			base.StopCoroutine(this.scaleAdjustmentRoutine);
			this.ClearScaleAdjustmentRoutine();
		}
		base.StartCoroutine(CardPresetAnimations.SlotUnPressedAnim(this.cardsHolder, this.initScale, new System.Action(this.ClearScaleAdjustmentRoutine)));
	}

	public void CardReleased(Card3D card)
	{
		this.isPressed = false;
		this.CardUnPressed(card);
	}

	/// <summary>
	/// This returns only while a position routine is running and no card is pressed. Otherwise it
	/// starts the invalid-selection animation and replaces the stored handle.
	/// </summary>
	public void InvalidSelection(Card3D card)
	{
		if (this.positionAdjustmentRoutine != null && !isPressed)
		{
			return;
		}
		this.positionAdjustmentRoutine =
        this.StartCoroutine(CardPresetAnimations.
      InvalidSelectionSlot(
      this.cardsHolder,
      this.transform.localScale.x, 
      new Action(this.ClearPositionAdjustmentRoutine)));
	}

	public void SetLiftedState(bool isLifted)
	{
		// Stopping the running routine, including an invalid-selection one, lets the new lift
		// target take over at once.
		if (this.positionAdjustmentRoutine != null)
		{
			base.StopCoroutine(this.positionAdjustmentRoutine);
		}
		this.positionAdjustmentRoutine = base.StartCoroutine(this
			.LocalPositionAdjustmentRoutine(isLifted ? this.liftedLocalPosOffset : Vector3.zero));
	}

	private IEnumerator LocalPositionAdjustmentRoutine(Vector3 offsetFromNeutralPos)
	{
		Transform adjustedTfm = transform;
		Vector3 startPos = adjustedTfm.localPosition;
		Vector3 newLocalPos = this.neutralSlotPosition + offsetFromNeutralPos;
		// The position is interpolated over hoverFeedbackDuration. With 0.1 s, t=0.05 lands
		// halfway. A zero duration skips the loop and snaps to the target.
		for (float t = 0.0f; t < this.hoverFeedbackDuration; t += Time.smoothDeltaTime)
		{
			adjustedTfm.localPosition 
				= Vector3.Lerp(startPos, newLocalPos, t / this.hoverFeedbackDuration);
			yield return null;
		}
		adjustedTfm.localPosition = newLocalPos;
		this.positionAdjustmentRoutine = null;
	}

	private void ClearScaleAdjustmentRoutine()
	{
		this.scaleAdjustmentRoutine = null;
	}

	private void ClearPositionAdjustmentRoutine()
	{
		this.positionAdjustmentRoutine = null;
	}

	public void ApplySFXReferences(List<SfxDelaySettings> prequeue, 
	AudioControlHook postqueue, 
	PrequeueSfxFilter sfxFilter,
	Func<AudioControlHook> moverEndSFXGetter)
	{
		// No value is passed for the third reference. The getter is stored for GetSFX_MoverEnd,
		// which returns null when none is set.
		this.ApplySFXReferences(prequeue, postqueue, null, sfxFilter);
		GetCardLossSFX = moverEndSFXGetter;
	}
	protected override AudioControlHook GetSFX_MoverEnd(CardPositioner pos)
	{
		return GetCardLossSFX?.Invoke();
	}

	protected override void QueueInstantAnimToFinalPosition(CardPositioner pos)
	{
		base.QueueInstantAnimToFinalPosition(pos);
		// This uses the same reverse index as UpdateTransforms. With three cards and the
		// positioner at index 0, offsetIndex is 2, which gives the x/y of spacing and a depth of
		// 2d.
		int offsetIndex = this.cards.Count - 1 - this.cards.FindIndex((Card3D p) => p.positioner == pos);
		if (offsetIndex < 0)
		{
			offsetIndex = 0;
		}
		Vector3 offset;
		if (offsetIndex >= this.maxNumberOfVisualCards)
		{
			float depth = offsetIndex * this.spacing.z;
			offset = ((this.maxNumberOfVisualCards - 1) * this.spacing);
			offset.z = depth;
		}
		else
		{
			offset = offsetIndex * this.spacing;
		}
		pos.QueueAnimation(new CardReparentAnimation(this.cardsHolder, true)
		{
			endingLayer = this.handLayer
		}, this);
		pos.QueueAnimation(new CardAnimTimed(0f, Space.Self, offset), this);
		// The trigger reads cards.Count when it runs, not when it was queued.
		pos.QueueAnimation(new CardAnimEventTrigger(delegate (CardPositioner p)
		{
			p.card.interactions.canInteract = (offsetIndex == 0);
			p.card.view.blockedHighlight = (offsetIndex < this.cards.Count - 1);
			if (p.card.cardInfo != null && this.privatizeCardsOnSettle)
			{
				this.CleanupCardOnSettle(p);
			}
		}, true), this);
	}

	public Vector2 GetHoverCardScreenSpacePosition()
	{
		// The local offset is turned into a world point, then into screen space through the card
		// camera.
		return MonoSingleton<MatchManager>.instance.cam.cardCamera.WorldToScreenPoint(this
			.transform.TransformPoint(this.hoverInspectionLocalSpaceOffset));
	}

	public void ModifyCardColliders(Vector3 sizePercentage, Vector3 pivotPercentage)
	{
		foreach (Card3D card3D in this.CardsInSlot)
		{
			card3D.interactions.ModifyColliderSize(sizePercentage, pivotPercentage);
		}
	}

	public void ResetCardColliders()
	{
		foreach (Card3D card3D in this.CardsInSlot)
		{
			card3D.interactions.ResetColliderSize();
		}
	}

	[HeaderAttribute("References")]
	[SerializeField]
	private Transform cardsHolder;

	[SerializeField]
	private GameObject countGO;

	[SerializeField]
	private TextMeshPro countTxt;

	[SerializeField]
	private bool privatizeCardsOnSettle;

    private bool isSlotForRealHand;

	private Func<AudioControlHook> GetCardLossSFX;

	private List<Card3D> cards = new List<Card3D>();

	/// <summary>
	/// This is the number of distinct x/y steps in the pile. Cards past it only step in depth.
	/// </summary>
	private int maxNumberOfVisualCards = 2;

	private bool collapsed;

	private Animator countAnim;

	private int currCount;

    private Vector3 neutralSlotPosition;

    /// <summary>
    /// A non-null handle means the routine is running. The routines' completion callbacks clear
    /// these handles.
    /// </summary>
    private Coroutine positionAdjustmentRoutine;

    private Coroutine scaleAdjustmentRoutine;

    private bool isPressed;

    private static readonly int DecreaseAnimTriggerKey = Animator.StringToHash("Decrease");

    private static readonly int IncreaseAnimTriggerKey = Animator.StringToHash("Increase");

}
