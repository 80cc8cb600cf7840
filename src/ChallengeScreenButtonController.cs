/// <summary>
/// Picks what the first-time-user guidance points at on the challenge screen, given a
/// ChallengeScreenElement index. The constructor builds the element list from the enum names in
/// declaration order, and UpdateElements adds any names that are missing. Focus handles
/// TierSection, TierZero and the two quest-collect buttons itself and passes every other element to
/// the base class. For TierZero and the quest-collect buttons, the check depends on live state read
/// from the expansion challenge screen: whether the free tier has been claimed, or whether that
/// quest panel holds the active guided quest. When the target doesn't apply and the indicator is an
/// FTUEChallengeIndicator, Focus sets bypass and moves the guidance checkpoint to the indicator's
/// fallback step.
/// </summary>
public class ChallengeScreenButtonController : MenuButtonController
{
    [UnityEngine.SerializeField] UnityEngine.Transform tierSection;

    public enum ChallengeScreenElement
    {
        Home,
        Back,
        QuestACollect,
        QuestAReroll,
        QuestBCollect,
        QuestBReroll,
        GetChallengePass,
        TierSection,
        TierZero
    }

    /// <summary>
    /// Adds one MenuElement per enum name, in declaration order, so a new controller starts with
    /// the elements in the same order as ChallengeScreenElement.
    /// </summary>
    public ChallengeScreenButtonController()
    {
        // initialize elements
        foreach (string element in System.Enum.GetNames(typeof(ChallengeScreenElement)))
        {
            elements.Add(new MenuElement(element));
        }
    }

    [UnityEngine.ContextMenu("Update Elements")]
    void UpdateElements()
    {
        // Runs from the Inspector context menu. It only appends elements whose tag matches no
        // existing element, so existing elements are never removed or reordered.
        var elementNames = System.Enum.GetNames(typeof(ChallengeScreenElement));
        for (int i = 0; i < elementNames.Length; i++)
        {
            var elementName = elementNames[i];
            // Matching is by tag equal to the enum name, so an element whose tag was renamed
            // counts as missing and a duplicate is added.
            var existingElementIndex = elements.FindIndex(menu => menu.tag == elementName);
            if (existingElementIndex < 0)
            {
                elements.Add(new MenuElement(elementName));
            }
        }
    }

    public override void Focus(int elementPos, 
        FTUEGuidanceImage guidanceImage, 
        string id = null, 
        bool focusOnly = false, 
        RainierScreenIndicator indicator = null
    )
    {
        // The int is cast without a range check, so a value outside the enum matches no named case
        // and falls through to the base Focus.
        var element = (ChallengeScreenElement)elementPos;
        if (element == ChallengeScreenElement.TierSection)
        {
            Focus(tierSection, guidanceImage);
            return;
        }

        if (element == ChallengeScreenElement.TierZero)
        {
            var expChallengeScreenManager = ManagerSingleton<RainierManager>.instance._mainMenuController.expansionChallengeScreen;
            // A claimedFreeTier value of -1 means the free tier has not been redeemed yet, so the
            // free reward button is still worth pointing at.
            bool freeTierClaimed = expChallengeScreenManager.serverData.highestRedeemedRank.claimedFreeTier != -1;
            if (!freeTierClaimed)
            {
                // focusOnly goes in the fifth argument of this overload; the two false values fill
                // the third and fourth parameters.
                Focus(expChallengeScreenManager.tiers.tierZeroFreeRewardButton, guidanceImage, false, false, focusOnly);
                return;
            }
            else if (indicator is FTUEChallengeIndicator ftueChallengeIndicator)
            {
                // bypass is set before the checkpoint advances, so the guidance step counts as
                // skipped instead of waiting on a button the player has already used. If the tier
                // is claimed and the indicator is some other type, nothing is focused.
                bypass = true;
                ManagerSingleton<FTUEManager>.instance.IncrementCheckpoint(ftueChallengeIndicator.fallbackStepID, ftueChallengeIndicator.fallbackStepName);
                return;
            }
        }
        else if(element is ChallengeScreenElement.QuestACollect or ChallengeScreenElement.QuestBCollect)
        {
            var expChallengeScreenManager = ManagerSingleton<RainierManager>.instance._mainMenuController.expansionChallengeScreen;
            var quests = expChallengeScreenManager.quests;
            // QuestACollect reads questPanelA and QuestBCollect reads questPanelB. Only the panel
            // that holds the active guided quest gets the focus.
            var isActiveFTUEQuest = element is ChallengeScreenElement.QuestACollect ? quests.questPanelA.isActiveFTUEQuest : quests.questPanelB.isActiveFTUEQuest;
            if( isActiveFTUEQuest)
            {
                base.Focus(elementPos, guidanceImage, id, focusOnly, indicator);
                return;
            }
            else if (indicator is FTUEChallengeIndicator ftueChallengeIndicator1)
            {
                // The same fallback as TierZero: a quest-collect button that isn't part of the
                // active guided quest is skipped by moving to the indicator's fallback step.
                bypass = true;
                ManagerSingleton<FTUEManager>.instance.IncrementCheckpoint(ftueChallengeIndicator1.fallbackStepID, ftueChallengeIndicator1.fallbackStepName);
                return;
            }
        }
        else
        {
            base.Focus(elementPos, guidanceImage, id, focusOnly, indicator);
        }
    }
}
