/*
 * Holds the animation timing, easing, curves, scales and offsets for card interactions, badges,
 * reveals and operation sequences as public fields. Their values can be tuned in the Unity
 * inspector, and each Header attribute groups them there by use. The class has no methods and
 * reads nothing itself.
 */
using System.Linq;
using Massive;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TunableAnimationParameters : MonoBehaviour {
	
	// Animation Curves
	public AnimationCurve pressInCurve;
	public AnimationCurve unpressCurve;
	public AnimationCurve invalidCurve;
	public AnimationCurve cardSlotShowCurve;

	public AnimationCurve selectCurve;
	public AnimationCurve deselectCurve;

	[Header("Damage Badge Animations")]
	public AnimationCurve attachCurve;
	public AnimationCurve detachCurve;

	// Drag 3D Multipliers
	[Header("Card Drag 3D")]
	public float drag3DSpeedMod = 1;
	public float drag3DRotationMod = 1;
	public float drag3DScaleMod = 1;

	// Card Hover
	[Header("Card Hover")]
	public float BCOnHoverScaleFactor = 1.5f;
	public float BCOnHoverLiftOffset = -1f;
	public float BCOnHoverDuration = 0.25f;
	public float BCOffHoverDuration = 0.25f;
	public float CCOnHoverScaleFactor = 1.5f;
	public float CCOnHoverLiftOffset = -1f;
	public float CCOnHoverDuration = 0.25f;
	public float CCOffHoverDuration = 0.25f;

	// Card Pressed
	[Header("Card Pressed")]
	public float pressDuration = 0.1f;
	/// <summary>
	/// Default press scale 0.9, below the default of 1 used by the drag modifiers.
	/// </summary>
	public float pressScaleOffset = 0.9f;

	// Card Unpressed
	[Header("Card Unpressed")]
	public float unpressDuration = 0.1f;

	// Invalid Selection
	[Header("Invalid Selection")]
	public float durationInvalid = 0.3f;
	/// <summary>
	/// Invalid-selection wobble: default duration 0.3 with an X pivot offset of 0.15.
	/// </summary>
	public float invalidXPivotOffset=.15f;

	// FaceDownCardReveal
	[Header("FaceDownCardReveal")]
	public float faceDownRevealInitDelay = 0.25f;
	public float faceDownRevealDelayOffset = 0.05f;

	//Reveal Grid
	[Header("Opponent Reveal")]
	public float opponentRevealWaitDuration = 2f;

	// Reveal Grid
	[Header("Reveal Grid")]
	public float revealGridSpacing = 1f;
	/// <summary>
	/// Grid scale defaults fall as the grid grows: 0.9 for two by two, 0.8 for three by three. The
	/// _LS fields repeat this for single and double rows.
	/// </summary>
	public float twoByTwoGridScale = 0.9f;
	public float threeByThreeGridScale = 0.8f;
	public float singleRowGridScale_LS = 0.9f;
	public float doubleRowGridScale_LS = 0.8f;

	// Play Card To Slot Animations
	[Header("Play Card To Slot Anim Settings")]
	public float durationToBoard = 0.15f;
	/// <summary>
	/// Ease values come from DOTween's Ease enum.
	/// </summary>
	public DG.Tweening.Ease easeToBoard = DG.Tweening.Ease.InCubic;

	public float durationBounceOut = 0.05f;
	public DG.Tweening.Ease easeBounceOut = DG.Tweening.Ease.OutCubic;

	public float durationBounceIn = 0.05f;
	public DG.Tweening.Ease easeBounceIn = DG.Tweening.Ease.InCubic;

	/// <summary>
	/// Scale offset 0.8, with a bounce-back share of 0.1.
	/// </summary>
	public float scaleOffset = .8f;
	public float scaleOffsetBounceBackPct = .1f;

	public float cardActionPendingIdleDuration = 0.2f;

	// Hide/Show Card Slot
	[Header("Card Slot Hide/Show")]
	public float cardSlotTransDuration = 0.2f;

	// Hand to Bench Select/Deselect
	[Header("Hand Slot Select/Deselect")]
	public float selectDuration = 0.25f;
	public float cardSlotYOffset = 3f;

	// Send Card to Owner Overtime
	[Header("Send Card to Owner Overtime")]
	public float initDelayBetweenCards = 0.02f;
	/// <summary>
	/// Defaults 0.02 and 0.002, so the per-card reduction is one tenth of the starting delay.
	/// </summary>
	public float subtractFromDelayPerCard = 0.002f;

	// Return Card to Owner Overtime
	[Header("Return Card to Owner Overtime")]
	public float durationToReturn = 0.5f;
	public DG.Tweening.Ease easeToReturn = DG.Tweening.Ease.InOutCubic;
	public float returnDelay = .01f;
	/// <summary>
	/// Return delay 0.01 per step with a ceiling of 1.
	/// </summary>
	public float maxDelay = 1f;

	// Transition To Big Card
	[Header("Transition To Big Card")]
	public float prevMenuTransitionDuration = 0.1f;
	public float prevMenuAlphaOffTarget = 0.4f;

	// Send Card to Big Card
	[Header("Send Card to Big Card")]
	public float durationToBC = 0.25f;
	public DG.Tweening.Ease easeToBC = DG.Tweening.Ease.OutCubic;

	public float durationBounceInBC = 0.2f;
	public DG.Tweening.Ease easeBounceInBC = DG.Tweening.Ease.OutCubic;

	/// <summary>
	/// Unity maps data serialized as durationBounceOuBC onto this field.
	/// </summary>
	[FormerlySerializedAs("durationBounceOuBC")]
	public float durationBounceOutBC = 0.2f;
	public DG.Tweening.Ease easeBounceOutBC = DG.Tweening.Ease.OutCubic;

	/// <summary>
	/// Overshoot 1.1 and undershoot 0.9 sit equally on either side of 1.
	/// </summary>
	public float scaleOvershootBC = 1.1f;
	public float scaleUndershootBG = .9f;

	// Return Card from Big Card
	[Header("Return Card from Big Card")]
	public float durationToReturnBC = 0.2f;
	public DG.Tweening.Ease easeToReturnBC = DG.Tweening.Ease.OutCubic;
	
	[Header("Card Brightness States")]
	public float fullBrightness = 1f;
	/// <summary>
	/// Brightness default 1 for full and 0.4 for unselectable cards.
	/// </summary>
	public float unselectableBrightness = .4f;

	public float pauseBeforeAttach = 1f;
	public float addDamageAnimDuration = 1f;
	public float healDamageAnimDuration = 1f;
	/// <summary>
	/// Badge positions default to Vector3.zero, except the heal end position, which defaults to
	/// Vector3.up.
	/// </summary>
	public Vector3 addDamageBadgeStartPos = Vector3.zero;
	public float attackDamageSequenceDuration = 0.25f;
	public Vector3 coveringStaticBadgePos = Vector3.zero;
	public Vector3 healDamageBadgeEndPos = Vector3.up;

    [Header("V-Union Animations")]
	public float ComboSwapDelayAfterGridShrink = 2f;
	public float ComboParticleLifetimeAfterSwap = 0.2f;
	/// <summary>
	/// Combo covering FX defaults to a uniform scale of 150, offset by -5 on Z.
	/// </summary>
	public Vector3 ComboCoveringFXScale = new Vector3(150,150,150);
	public Vector3 ComboCoveringFXOffset = new Vector3(0,0,-5);
	public float ComboRevealedDiscardCloseDelay = 0.2f;
	public float ComboRevealedDelayBeforeFinalMotion = 0.8f;

	[Header("Prize Reveal Flip")]
	public float MultiRevealPrizeFlipDelay = 0.2f;

	[Header("Operation Sequence Timing")]
	public float postOp_paddingYieldTime = .2f;
	public float postOp_generousYieldTime = 2f;
	public float actionOp_menuClosureYieldTime = 0.15f;
	public float swapOp_extractHiddenStaggerDelay = 0.1f;
	public float swapOp_postExtractHiddenYieldTime = 0.2f;
	public float moveOp_waitBetweenCardsIfOnlyAnimate = 2f;

	public float uiOp_RPS_lingerDuration = 3f;
	public float uiOp_cardActionEvalDelay = .5f;

	public float evoOp_revealDuration = 1f;
	public float evoOp_evoFXduration = 1;

	public float statusOp_staggerTime = .25f;

	public float revealOp_menuLingerDuration = 4;
	public float revealOp_menuBgClosureDelay = .2f;
	public float revealOp_menuActivatedCardReturnDelay = .4f;

	public float startEndCapOp_benchResizeDuration = 1.25f;

	[Header("Sidebar")]
	public float singleUseTokenFlipDuration = 1f;

	[Header("Misc")]
	public float selectionSkippedMessageDuration = 2.5f;
}
