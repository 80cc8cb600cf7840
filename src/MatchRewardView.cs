/*
 * Fills a post-match reward panel with coin, player XP, challenge XP and rank XP amounts, and
 * shows or hides it through an AnimatedSetActive. SetupAndShow turns the rank XP row on only for
 * ranked games. It then passes each amount through RefreshAmount, using zeros when no reward info
 * is given, and plays the show transition. Hide sets the transition speed to 1 and
 * SkipToSequenceEnd sets it to 100.
 */
using System.Collections.Generic;
using _Rainier.Scripts.Decorators;
using MatchLogic;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class MatchRewardView : MonoBehaviour
{
    [SerializeField] private AnimatedSetActive visibilityController;
    [SerializeField] private LocText coinCount;
    [SerializeField] private LocText playerXPCount;
    [SerializeField] private LocText challengeXPCount;
    [SerializeField] private LocText rankXPCount;
    [SerializeField, RequiredDecorator("Will be on/off depending on GameplayType")] private GameObject rankXPView;

    public void SetupAndShow(MatchRewardInfo rewardInfo)
    {
        // Set here as well as in RefreshSeasonRankXP, so the row's visibility is right even if
        // rewardInfo is null.
        rankXPView.SetActive(NetworkMatchController.gameplayType == GameplayType.RANKED);
        if (rewardInfo != null)
        {
            RefreshCoinsEarned(rewardInfo.Coins);
            RefreshPlayerXP(rewardInfo.PlayerXP);
            RefreshChallengeXP(rewardInfo.ChallengeXP);
            RefreshSeasonRankXP(rewardInfo.RankXP);
        }
        else
        {
            RefreshCoinsEarned(0);
            RefreshPlayerXP(0);
            RefreshChallengeXP(0);
            RefreshSeasonRankXP(0);
        }

        visibilityController.Show();
    }
    public void RefreshCoinsEarned(int coinsEarned) => RefreshAmount(coinsEarned, coinCount);
    public void RefreshPlayerXP(int playerXP) => RefreshAmount(playerXP, playerXPCount);
    public void RefreshChallengeXP(int challengeXP) => RefreshAmount(challengeXP, challengeXPCount);
    public void RefreshSeasonRankXP(int seasonXP)
    {
        // Changes rankXPView only when its state differs. In a non-ranked game rankXPCount is left
        // as it was.
        bool isRankedGame = NetworkMatchController.gameplayType == GameplayType.RANKED;

        if (isRankedGame)
        {
            if (!rankXPView.activeSelf)
            {
                rankXPView.SetActive(true);
                
            }
            RefreshAmount(seasonXP, rankXPCount);
        }
        else if (rankXPView.activeSelf)
        {
            rankXPView.SetActive(false);
        }
    }

    private void RefreshAmount(int amount, LocText locText)
    {
        if (locText)
        {
            string amountText;

            // Positive amounts get a plus sign: 25 becomes "+25", while 0 stays "0" and -5 stays
            // "-5".
            if (amount > 0)
            {
                amountText = string.Format("+{0}", amount);
            }
            else
            {
                amountText = string.Format("{0}", amount);
            }

            locText.SetTextDirect(amountText);
        }
    }

    public void Hide()
    {
        // Sets the speed back to 1, undoing a 100 left by SkipToSequenceEnd, before the hide
        // transition plays.
        visibilityController.SetTransitionSpeed(1);
        visibilityController.Hide();
    }

    public void SkipToSequenceEnd() =>
        visibilityController.SetTransitionSpeed(100);


    /// <summary>
    /// Serializable so its fields can be set in the inspector. It pairs a horizontal layout group
    /// with a list of reward RectTransforms.
    /// </summary>
    [System.Serializable]
    class RewardLayoutGroupings
    {
        public HorizontalLayoutGroup layoutGroup;
        public List<RectTransform> rewardViews;
    }
}
