/*
 * Indicator for the expansion challenge screen: the constructor fixes screenType, and
 * GetElementPos sets the transition and focus-only flags from the chosen element before returning
 * that element as its integer position.
 */
using UnityEngine;


public class FTUEChallengeIndicator : RainierScreenIndicator {
    [SerializeField]
    ChallengeScreenButtonController.ChallengeScreenElement element;
    [SerializeField]
    bool onlyFocus;

    /// <summary>
    /// The fallback step fields are drawn in the inspector only for TierZero, QuestACollect and
    /// QuestBCollect.
    /// </summary>
    [DrawIf("element",
        ChallengeScreenButtonController.ChallengeScreenElement.TierZero,
        ChallengeScreenButtonController.ChallengeScreenElement.QuestACollect,
        ChallengeScreenButtonController.ChallengeScreenElement.QuestBCollect
    )]
    public int fallbackStepID;
    [DrawIf("element",
        ChallengeScreenButtonController.ChallengeScreenElement.TierZero,
        ChallengeScreenButtonController.ChallengeScreenElement.QuestACollect,
        ChallengeScreenButtonController.ChallengeScreenElement.QuestBCollect
    )]
    public string fallbackStepName = "";

    public FTUEChallengeIndicator() {
        screenType = ScreenType.ExpansionChallenge;
    }

    protected override int GetElementPos() {
        // Only Back and Home are marked as transitions.
        SetTransition(element == ChallengeScreenButtonController.ChallengeScreenElement.Back || element == ChallengeScreenButtonController.ChallengeScreenElement.Home);
        SetFocusOnly(onlyFocus);
        return (int)element;
    }
}
