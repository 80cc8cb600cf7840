/*
 * Gathers fragment cards into grid cells and then merges them by narrowing the grid spacing along
 * a curve. PrepareToCombineCards has to run first: it sets the expected fragment count, resets the
 * counters, stores the completion callback and applies the curve's first spacing value. Each
 * MoverStart takes the next grid cell in arrival order. When the expected number of fragments have
 * finished moving, a coroutine animates the spacing and then invokes the callback.
 * SnapCardToCoverFragments then moves one chosen card onto the centered rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LANNOLIX.Extensions;
using UnityEngine;
using UnityEngine.UI;


public class CardCombinationMover : MultiCardDelayMover
{
    [SerializeField] private FillRectOptions fragmentRectMotionSettings = new FillRectOptions();
    [SerializeField] private FillRectOptions centeredRectMotionSettings = new FillRectOptions();
        
    [SerializeField] private List<RectTransform> combinationGridRects;
    [SerializeField] private RectTransform centeredComboRect;
    [SerializeField] private GridLayoutGroup fragmentGrid;
    [SerializeField] private AnimationCurve gridSpacingCurve;

    private int numExpectedCombinedCards = -1;
    private int numMoveStarts;
    private int numFragmentsInPosition;
    private Action onCombinationFinished;

    public void PrepareToCombineCards(int numCombinedCards, Action cardCombinationComplete)
    {
        numExpectedCombinedCards = numCombinedCards;
        numFragmentsInPosition = 0;
        numMoveStarts = 0;
        onCombinationFinished = cardCombinationComplete;
        // The first key of the curve gives the starting spacing, which is used for both axes.
        float spacing = gridSpacingCurve[0].value;
        fragmentGrid.spacing = new Vector2(spacing, spacing);
    }

    protected override void MoverStart(CardPositioner positioner)
    {
        // The arrival index selects the cell: the first card started goes to
        // combinationGridRects[0] and the second to [1]. The list therefore needs at least as many
        // rects as expected cards.
        int pool = numMoveStarts;
        numMoveStarts++;

        QueueInitialDelay(positioner, false);
        base.MoverStart(positioner);

        // A card arriving from a location that has a previous-mover sequence queues neither the
        // cell move nor the ready mark, so it does not count toward numFragmentsInPosition.
        if(previousMoverSequences == null || !previousMoverSequences.HasSequence(positioner.LastMoverType))
        { 
            CardPresetAnimations.QueueMoveToRect(positioner, 
                                                 combinationGridRects[pool], 
                                                 this, 
                                                 fragmentRectMotionSettings,
                                                 $"frag{pool}->CCM corner",
                                                 false);

            //mark completion of fragmentCard relocation
            positioner.QueueAnimation(new CardAnimEventTrigger(MarkFragmentReadyForCombination, true), this);
        }
    }

    private void MarkFragmentReadyForCombination(CardPositioner fragment)
    {
        numFragmentsInPosition++;
        // With three expected cards, the third ready mark starts the shrink.
        if (numFragmentsInPosition >= numExpectedCombinedCards)
        {
            StartCoroutine(ShrinkGridToMergeCards());
        }
    }

    private IEnumerator ShrinkGridToMergeCards()
    {
        // The loop runs from the first key's time to the last key's time, advancing by the
        // smoothed frame time, so the shrink lasts as long as the curve's time span.
        float time = gridSpacingCurve[0].time;
        float endTime = gridSpacingCurve[gridSpacingCurve.length - 1].time;
        Vector2 updatedSpacing = new Vector2();
        while (time < endTime)
        {
            updatedSpacing.x = updatedSpacing.y = gridSpacingCurve.Evaluate(time);
            fragmentGrid.spacing = updatedSpacing;
            time += Time.smoothDeltaTime;
            yield return null;
        }

        // Resetting here makes the next combination start again at cell zero.
        numMoveStarts = 0;
        onCombinationFinished?.Invoke();
    }

    public void SnapCardToCoverFragments(Card3D primaryFragment)
    {
        CardPresetAnimations.QueueMoveToRect(primaryFragment.positioner,
                                             centeredComboRect,
                                             this,
                                             centeredRectMotionSettings,
                                             "SnapToFullCombo",
                                             false);
    }

    public Transform GetComboEffectAnchor()
    {
        return centeredComboRect;
    }
}
