/*
 * Builds the dev menu's fake-inbox form and server-version panel by hand, wiring their private
 * fields by reflection, and checks what they show and produce. The fields start inactive and are
 * activated only after wiring, so their startup code sees the wired fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.SceneBuilding;

namespace Game.Tests
{
    // Dev utility forms.
    public class DevUtilityTests : EngineTest
    {

        private static TextOrDropdownController Field(string text, params string[] options) => Field(text, out _, options);

        /// <summary>
        /// Makes a field that pairs a text input with a dropdown. The options are added in order,
        /// so dropdown value n picks options[n].
        /// </summary>
        private static TextOrDropdownController Field(string text, out TMP_Dropdown dropdown, params string[] options)
        {
            var go = new GameObject("Field");
            var controller = go.AddComponent<TextOrDropdownController>();
            var input = new GameObject("Text").AddComponent<TMP_InputField>();
            input.text = text;
            dropdown = new GameObject("Dropdown").AddComponent<TMP_Dropdown>();
            dropdown.AddOptions(new List<string>(options));
            Set(controller, "_textField", input);
            Set(controller, "_dropdown", dropdown);
            return controller;
        }

        [Fact]
        public void FakeInboxFormBuildsABackdatedMessageWithItsAward()
        {
            var go = new GameObject("SendFakeInbox");
            go.SetActive(false);
            var form = go.AddComponent<SendFakeInboxMessageController>();
            var sentDaysAgo = new GameObject("SentDaysAgo").AddComponent<TMP_InputField>();
            var expires = new GameObject("Expires").AddComponent<TMP_InputField>();
            var title = Field("", out var titleDropdown, "inbox_title_welcome", "inbox_title_gift");
            Set(form, "_sentDaysAgoText", sentDaysAgo);
            Set(form, "_expiresDaysAfterSendingText", expires);
            Set(form, "_messageTitleController", title);
            Set(form, "_messageBodyController", Field("inbox_body_typed"));
            Set(form, "_itemSetAwardController", Field("itemset_booster_3"));
            // Activation runs the form's startup. One step later the inputs show their defaults:
            // sent 0 days ago, expiring 90 days later.
            go.SetActive(true);
            Engine.Step();
            Assert.Equal("0", sentDaysAgo.text);
            Assert.Equal("90", expires.text);

            // After the toggle, the title comes from the dropdown, so value 1 selects
            // "inbox_title_gift" and the empty text is not used.
            title.OnUseToggle();
            titleDropdown.value = 1;
            sentDaysAgo.text = "3";
            // "soon" is not a number, yet the test expects the 90-day gap shown as the default.
            expires.text = "soon";
            long before = DateTime.UtcNow.Ticks;
            var message = form.GenerateInboxMessage();

            // A message sent 3 days ago has createdOn about 3 × TicksPerDay before the send. One
            // second of slack covers the time between reading the clock and generating the
            // message.
            Assert.InRange(before - message.createdOn, 3 * TimeSpan.TicksPerDay - TimeSpan.TicksPerSecond, 3 * TimeSpan.TicksPerDay + TimeSpan.TicksPerSecond);
            Assert.Equal(90 * TimeSpan.TicksPerDay, message.expiresOn - message.createdOn);
            var payload = JObject.Parse(message.data["payload"]);
            Assert.Equal("inbox_title_gift", (string)payload["headerTextId"]);
            Assert.Equal("inbox_body_typed", (string)payload["bodyTextId"]);
            Assert.Equal("itemset_booster_3", (string)payload["action"]["metadata"]);
        }

        [Fact]
        public void ServerVersionPanelShowsTheShippedGameVersion()
        {
            var go = new GameObject("Version");
            go.SetActive(false);
            var text = go.AddComponent<TextMeshProUGUI>();
            // Wired while the object is inactive, so the display text is set before the panel
            // first enables and fills it.
            Set(go.AddComponent<ServerVersionTextDisplay>(), "displayText", text);
            go.SetActive(true);
            Assert.Equal("1.0.0.0", text.text);
        }
    }
}
