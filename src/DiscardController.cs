/*
 * Gives the discard pile press feedback and keeps its cards stacked in order. When the display
 * overlay is closed and no selection is pending, a press squashes the pile's transform with a
 * coroutine and a release scales it back toward the rest scale captured in Awake. While a
 * selection is pending, presses and releases go instead to the pressed card's mover, if that mover
 * implements ICardInteractionAnimationTrigger. Gained cards become interactable, get a sort order
 * from the pile count and lose attached items. Inspecting a single card is allowed only while the
 * discard overlay is the current menu.
 */
using System.Collections;
using _Rainier.Scripts.Decorators;
using UnityEngine;

public class DiscardController : CardPileOwner {
    public override bool ShowSelectionOverrideHighlights => false;

    [Header("Press/Unpress Variables")]
    [SerializeField] private float pressScaleYAmt = .75f;
    /// <summary>
    /// Rest scale that both animations are computed from, so repeated presses don't shrink the pile
    /// further each time.
    /// </summary>
    Vector3 initScale = Vector3.zero;
    /// <summary>
    /// Running press coroutine, kept so a new press or a release can stop it; the press clears it
    /// when it completes.
    /// </summary>
    private Coroutine pressedAnim;
    [SerializeField, RequiredDecorator("Required to show cards in discard display overlay")]
    private DiscardDisplayOverlay displayCardGridInspectionOverlay;

    #region Overrides

    protected override void Awake() {
        base.Awake();
        // Captured after base.Awake, before any press has changed the scale.
        initScale = transform.localScale;
    }

    protected override void ModifyGainedCard3D(Card3D card) {
        base.ModifyGainedCard3D(card);
        card.interactions.canInteract = true;
        // Order is Count - 1, so with three cards in cardsInPile the gained card gets order 2, the
        // highest list index.
        card.positioner.SetCardOrder(cardsInPile.Count - 1);
        card.view.CleanUpAttachedItems();
    }

    protected override void RemoveCardFromLocalRegistry(OwnerData data) {
        base.RemoveCardFromLocalRegistry(data);
        cardsInPile.Remove(data.card);
    }

    protected override IMultiCardDisplayOverlay GetDisplayGridOverlay() {
        return displayCardGridInspectionOverlay;
    }

    protected override bool AllowInspectionOfSingleCard(Card3D card) {
        return MatchManager.instance.MenuNavigation.IsCurrentMenuOfType<DiscardDisplayOverlay>();
    }

    #endregion

    /// <summary>
    /// Renumbers sort orders to match list positions; after a middle card is removed, orders 0 and
    /// 2 become 0 and 1.
    /// </summary>
    void UpdateCardsOrder() {
        int c = cardsInPile.Count;
        for (int i = 0; i < c; i++) {
            cardsInPile[i].positioner.SetCardOrder(i);
        }
    }

    //Scale Down Card on Press
    public override void OnCardPressed(Card3D card, Vector2 touchPosScreen, bool isAltPress) {
        base.OnCardPressed(card, touchPosScreen, isAltPress);
        if (!displayCardGridInspectionOverlay.isOpen && !AwaitingSelection) {
            // Stops an earlier press so two coroutines don't write localScale in the same frame.
            if (pressedAnim != null) {
                StopCoroutine(pressedAnim);
            }

            pressedAnim = StartCoroutine(PressDeckAnim());
        }

        if (AwaitingSelection) {
            if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger mover) {
                mover.CardPressed(card);
            }
        }
    }

    //Reset Card Size on release
    public override void OnCardRelease(Card3D card, Vector2 touchPosScreen, bool isAltPress, bool prohibitDropHandling = false) {
        base.OnCardRelease(card, touchPosScreen, isAltPress, prohibitDropHandling);
        if (!displayCardGridInspectionOverlay.isOpen && !AwaitingSelection) {
            if (pressedAnim != null) {
                StopCoroutine(pressedAnim);
            }

            // The release animation starts from whatever scale an interrupted press had reached.
            StartCoroutine(UnpressAnim());
        }

        if (AwaitingSelection) {
            if (card.positioner.CurrentMover is ICardInteractionAnimationTrigger mover) {
                mover.CardUnPressed(card);
            }
        }
    }

    private IEnumerator PressDeckAnim() {
        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.shuffleAudio2);
        float timer = 0;
        float duration = MatchManager.instance.paths.pressDuration;
        Vector3 startScale = this.transform.localScale;
        float offset = MatchManager.instance.paths.pressScaleOffset;
        // X and y are scaled by pressScaleOffset and z by pressScaleYAmt; with initScale (1,1,1),
        // an offset of 0.9 and the default 0.75, the result is (0.9, 0.9, 0.75).
        Vector3 endScale = new Vector3(initScale.x * offset, initScale.y * offset, initScale.z * pressScaleYAmt);
        AnimationCurve pressCurve = MatchManager.instance.paths.pressInCurve;
        while (timer < duration) {
            this.transform.localScale = Vector3.Lerp(startScale, endScale, pressCurve.Evaluate(timer / duration));
            timer += Time.smoothDeltaTime;
            yield return null;
        }

        // Snaps to the target, because the loop exits before the curve is sampled at t = 1.
        this.transform.localScale = endScale;
        pressedAnim = null;
    }

    private IEnumerator UnpressAnim() {
        float timer = 0;
        float duration = MatchManager.instance.paths.unpressDuration;
        Vector3 startScale = this.transform.localScale;
        Vector3 endScale = new Vector3(initScale.x, initScale.y, initScale.z);
        AnimationCurve unpressCurve = MatchManager.instance.paths.unpressCurve;
        while (timer < duration) {
            // LerpUnclamped lets curve values outside 0..1 overshoot past the rest scale before
            // the final snap.
            this.transform.localScale = Vector3.LerpUnclamped(startScale, endScale, unpressCurve.Evaluate(timer / duration));
            timer += Time.smoothDeltaTime;
            yield return null;
        }

        this.transform.localScale = endScale;
    }

    protected override void PlayCardGainedFX(OwnerData data, bool gainedFromDrop) {
        base.PlayCardGainedFX(data, gainedFromDrop);
        // Only an opponent card whose data.playerPos is HAND gets the opponent sound; every other
        // gain plays the player sound.
        if (data.card.playerID == PlayerID.OPPONENT && data.playerPos == PlayerPos.HAND) {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.opponentPendingToDiscard);
        } else {
            MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.playerPendingToDiscard);
        }
    }
}
