using System;
using System.Collections.Generic;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 54-55: match end and league. The results overlay and league tower controller are not in the build yet;
    // these drive the reward icon and the season countdown they use.
    public class MatchEndTests : EngineTest
    {
        // Job 54: a reward icon handed to its counter flies to the counter and shrinks along its curve.
        [Fact]
        public void RewardIconFliesToItsNewParentOnce()
        {
            var counter = new GameObject("CoinCounter").transform;
            var icon = new GameObject("CoinIcon").AddComponent<MatchRewardIcon>();
            icon.curve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            icon.transform.localPosition = new Vector3(5f, 2f, 0f);
            Engine.Step();

            icon.transform.SetParent(counter, false);
            Engine.RunFrames(30);
            Assert.InRange(icon.transform.localPosition.y, 0.5f, 1.9f);

            icon.transform.SetParent(null, false);
            icon.transform.SetParent(counter, false);
            Engine.RunFrames(90);
            Assert.True(icon.transform.localPosition.magnitude < 0.1f, icon.transform.localPosition.ToString());
            Assert.True(icon.transform.localScale.x < 0.05f);
        }

        // Job 55: the season timer counts down in the largest units left.
        [Fact]
        public void SeasonCountdownShowsTheLargestUnitsLeft()
        {
            LocalizationManager.Instance.SetLocalizationTable(new Dictionary<string, string>
            {
                ["global_countdown_timer_wd"] = "{0}w {1}d",
                ["global_countdown_timer_dh"] = "{0}d {1}h",
                ["global_countdown_timer_hm"] = "{0}h {1}m",
                ["global_countdown_timer_s"] = "{0}s",
            });
            var go = new GameObject("SeasonTimer");
            var text = go.AddComponent<TextMeshProUGUI>();
            var timer = go.AddComponent<TimeLeftDisplay>();
            timer.timeLeftText = go.AddComponent<LocText>();

            var cases = new[] { (TimeSpan.FromHours(9 * 24 + 1), "1w 2d"), (new TimeSpan(2, 3, 10, 0), "2d 3h"), (new TimeSpan(0, 1, 30, 30), "1h 30m"), (TimeSpan.FromMinutes(-5), "0s") };
            foreach (var (left, shown) in cases)
            {
                timer.SetEndTime(DateTime.UtcNow + left);
                Assert.Equal(shown, text.text);
            }
        }
    }
}
