using System.Collections.Generic;
using System.Reflection;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Jobs 43-53: the match board. The operation classes and MatchManager are not in the build yet; these tests drive
    // the board pieces they hand results to.
    public class MatchBoardTests : EngineTest
    {
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        // Job 44 (ApplyDamage/Heal operations end in DamageCounterController.Initialize).
        [Fact]
        public void DamageCounterShowsDamageWithImpactAndHealingWithout()
        {
            var go = new GameObject("DamageCounter");
            go.SetActive(false);
            var counter = go.AddComponent<DamageCounterController>();
            var text = go.AddComponent<TextMeshPro>();
            var particles = new GameObject("Impact");
            Set(counter, "_damageText", text);
            Set(counter, "damageColor", Color.red);
            Set(counter, "healColor", Color.green);
            Set(counter, "impactParticles", particles);
            go.SetActive(true);

            counter.Initialize(30);
            Assert.Equal("+30", text.text);
            Assert.Equal(Color.red, text.color);
            Assert.True(particles.activeSelf);

            counter.Initialize(-20);
            Assert.Equal("-20", text.text);
            Assert.Equal(Color.green, text.color);
            Assert.False(particles.activeSelf);
        }

        // Job 47: retreat cost as RetreatOption hands it to the short display (RetreatOption is not in the build).
        [Fact]
        public void ShortRetreatCostShowsAttachedOverNeeded()
        {
            var go = new GameObject("Retreat");
            var display = go.AddComponent<ShortRetreatCostDisplay>();
            var text = go.AddComponent<TextMeshProUGUI>();
            var empty = new GameObject("Empty").AddComponent<Image>();
            var filled = new GameObject("Filled").AddComponent<Image>();
            Set(display, "emptyEnergy", empty);
            Set(display, "filledEnergy", filled);
            Set(display, "locText", go.AddComponent<LocText>());

            display.Setup(new List<KeyValuePair<EnergyType, int>> { new KeyValuePair<EnergyType, int>(EnergyType.Colorless, 3) }, "{R}{W|P}", false, false, Color.white);

            Assert.Equal("2/<b>3</b>", text.text);
            Assert.True(filled.gameObject.activeSelf);
            Assert.False(empty.gameObject.activeSelf);
        }

        // Job 49: the turn clock's animator state.
        [Fact]
        public void MatchClockResetRunsTheClockAndOpponentTurnStopsIt()
        {
            var animator = new GameObject("Clock").AddComponent<Animator>();
            var clock = animator.gameObject.AddComponent<MatchClockAnimationTrigger>();
            Set(clock, "animationPlayer", animator);

            clock.ClockActivityChanged(false);
            Assert.True(animator.GetBool("IsOpponentTurn"));
            clock.ResetClock();
            Assert.False(animator.GetBool("IsOpponentTurn"));
            Assert.True(animator.GetBool("Reset"));
        }

        // Job 52: the in-match hover setting is loaded from and saved to the player's preferences.
        [Fact]
        public void HoverSettingLoadsDefaultOnAndKeepsThePlayersChoice()
        {
            MatchToggleSettings Open()
            {
                var go = new GameObject("Settings");
                go.SetActive(false);
                var settings = go.AddComponent<MatchToggleSettings>();
                settings.hoverToggle = new GameObject("Hover").AddComponent<Toggle>();
                settings.hoverToggle.isOn = false;
                go.SetActive(true);
                return settings;
            }

            var first = Open();
            Assert.True(first.hoverToggle.isOn);
            first.hoverToggle.isOn = false;
            first.ToggleHoverToggleButton();
            Object.Destroy(first.gameObject);

            Assert.False(Open().hoverToggle.isOn);
        }

        // Job 53: the prize counter on the battle HUD.
        [Fact]
        public void PrizeCounterShowsTheInitialAndUpdatedCount()
        {
            var go = new GameObject("Prizes");
            var counter = go.AddComponent<BIO_PrizeCounter>();
            var text = go.AddComponent<TextMeshProUGUI>();
            Set(counter, "prizeCountDisplay", go.AddComponent<LocText>());
            Set(counter, "prizeChangeanim", go.AddComponent<Animation>());
            counter.Initialize();
            Assert.Equal("0", text.text);
            counter.UpdatePrizeCount(5);
            Assert.Equal("5", text.text);
        }

        // Job 47 rules: the attack overlay's split of a card's actions (ActionListUtils): abilities, bench abilities,
        // attach and evolve go with the abilities, attacks apart, each action once, other types dropped.
        [Fact]
        public void ActionsSplitIntoAbilitiesAndAttacksEachOnce()
        {
            KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction> A(string guid, MatchLogic.ActionType type) =>
                new KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction>(null, new MatchLogic.MatchAction { actionGuid = guid, actionType = type });
            var all = new[]
            {
                A("a1", MatchLogic.ActionType.ACTION_TYPE_ATTACK), A("b1", MatchLogic.ActionType.ACTION_TYPE_ABILITY), A("a1", MatchLogic.ActionType.ACTION_TYPE_ATTACK),
                A("b2", MatchLogic.ActionType.ACTION_TYPE_BENCH_ABILITY), A("e1", MatchLogic.ActionType.ACTION_TYPE_ENERGY_ATTACH), A("v1", MatchLogic.ActionType.ACTION_TYPE_EVOLUTION),
                A("x1", MatchLogic.ActionType.PowerOfUnknownFavor), A("a2", MatchLogic.ActionType.ACTION_TYPE_ATTACK)
            };
            var abilities = new List<KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction>>();
            var attacks = new List<KeyValuePair<CardDatabase.DataAccess.CardActionDataRow, MatchLogic.MatchAction>>();

            ActionListUtils.ExtractAttacksAndAbilities(all, abilities, out int abilityCount, attacks, out int attackCount);

            Assert.Equal(new[] { "b1", "b2", "e1", "v1" }, abilities.ConvertAll(a => a.Value.actionGuid));
            Assert.Equal(new[] { "a1", "a2" }, attacks.ConvertAll(a => a.Value.actionGuid));
            Assert.Equal((4, 2), (abilityCount, attackCount));
        }

        // Job 51, at AvatarManager.SendEmote (PlayEmote needs the match scene's MatchManager and avatar controller):
        // an emote reaches the server's match at most once per 3.5 s cooldown.
        [Fact]
        public void EmoteIsSentToTheMatchAtMostOncePerCooldown()
        {
            StandInServer.LocalServer.Instance.Matches.Create("starter-deck", MatchLogic.GameplayType.PVE.ToString(), MatchLogic.GameMode.Standard.ToString());
            var sent = new List<string>();
            System.Action<string, MatchLogic.MatchOperationResult, List<MatchLogic.ActionModification>> onResult = (id, r, m) => sent.Add(r.playerOperation.operationType);
            RainierClientSDK.MatchService.receiveMatchOperationResult += onResult;
            var avatars = new GameObject("AvatarManager").AddComponent<AvatarManager>();
            var send = typeof(AvatarManager).GetMethod("SendEmote", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                send.Invoke(avatars, new object[] { "wave" });
                send.Invoke(avatars, new object[] { "cheer" });
                Engine.RunFrames(3, 1f);
                send.Invoke(avatars, new object[] { "cheer" });
                Engine.RunFrames(1, 1f);
                send.Invoke(avatars, new object[] { "thumbs" });
                Engine.RunFrames(2);
            }
            finally
            {
                RainierClientSDK.MatchService.receiveMatchOperationResult -= onResult;
            }
            Assert.Equal(new[] { "SendEmote:wave", "SendEmote:thumbs" }, sent);
        }
    }
}
