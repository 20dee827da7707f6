/*
 * Covers the support features reached from the main menu against the served session: the support
 * tab's chat, the side menu's bug report, the feedback form reached by declining the rating
 * prompt, and the contact page's links with the settings hub's help panel. The chat's opened chats
 * and messages live in server.State.SupportChats and are read under its lock. Menu steps one frame
 * before finding the main menu panel. Every wait that relies on polling sets EngineHost.FixedStep
 * to half a second and always sets it back to 0.
 */
using ProgramStart;
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Social
{
    // C8: support from the main menu: the support chat in the support tab, the bug report and the feedback form, the contact links.
    public sealed class SupportJobTests : SocialSession
    {
        static MainMenuPanel Menu()
        {
            // One frame runs first so the panel list reflects the state after the last action.
            EngineHost.Step();
            return UiManager.Instance.Panels.OfType<MainMenuPanel>().First();
        }

        /// <summary>
        /// The chats are copied under the server's lock, since the served session writes to the
        /// same dictionary.
        /// </summary>
        JsonObject[] Chats() { lock (server.State.SupportChats) return server.State.SupportChats.Values.ToArray(); }

        // The support tab's chat bubbles.
        static int Bubbles(GoftinoManager chat) => chat.chatscene.content.childCount;

        [Fact]
        public void C8_the_support_tab_opens_one_chat_sends_the_typed_message_and_polls_the_operators_answer()
        {
            Boot(Serve());
            PlayToMainMenu();
            // The test fails early if boot logged that the chat's init was skipped, before any tab
            // is opened.
            Assert.False(Logged("Goftino init skipped"));
            MainMenuPanel menu = Menu();
            menu.menuButton.onClick.Invoke();
            menu.menuItemSupportButton.onClick.Invoke();
            Assert.True(menu.supportPanel.activeInHierarchy);
            GoftinoManager chat = menu.supportPanel.GetComponent<GoftinoManager>();
            // A chat is opened with the player's details; the operator's greeting is shown.
            Assert.True(EngineHost.RunUntil(() => SelvoroManager.Instance.userData.localData.goftinodata?.chatId is { Length: > 0 }, Frames));
            JsonObject opened = Assert.Single(Chats());
            // The chat's first message carries the player's id in the UserId:[...] form.
            Assert.Contains("UserId:[" + Me + "]", opened["messages"][0]["content"].ToString());
            // One bubble: the operator's greeting.
            Assert.Equal(1, Bubbles(chat));
            chat.user_messege.text = "help";
            chat.send_btn.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat) == 2, Frames));
            Assert.Equal("help", opened["messages"].AsArray().Last()["content"].ToString());
            // Another tab and back: the same chat is read again, none opened, and polled every 15 s (frames of half a second here,
            // with the service's answers between them), which brings the operator's answer.
            GameStart.Tap(menu.gameButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => !menu.supportPanel.activeSelf, Frames));
            GameStart.Tap(menu.supportButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => Logged("userID and chatID Have a value"), Frames));
            // A predicate that never holds lets 30 frames pass, after which the chat count and the
            // bubble count must be unchanged.
            EngineHost.RunUntil(() => false, 30);
            Assert.Single(Chats());
            Assert.Equal(2, Bubbles(chat));
            lock (server.State.SupportChats)
                opened["messages"].AsArray().Add(new JsonObject { ["message_id"] = "op1", ["sender"] = new JsonObject { ["from"] = "operator", ["id"] = "operator" },
                    ["date"] = DateTime.UtcNow.ToString("o"), ["content"] = "hello", ["type"] = "text", ["is_seen"] = false });
            // At half a second a frame, a 15 s poll comes every 30 frames; the finally resets the
            // step so that a failure does not leave later tests running on it.
            EngineHost.FixedStep = 0.5f;
            try { Assert.True(EngineHost.RunUntil(() => Bubbles(chat) == 3, Frames)); }
            finally { EngineHost.FixedStep = 0f; }
            // The update request's log line shows the answer arrived through polling.
            Assert.True(Logged("Update Request Sended"));
        }

        // A chat opened on this visit is polled too: the operator's answer shows without leaving the tab.
        [Fact]
        public void C8_a_newly_opened_support_chat_shows_the_operators_answer()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            menu.menuButton.onClick.Invoke();
            menu.menuItemSupportButton.onClick.Invoke();
            GoftinoManager chat = menu.supportPanel.GetComponent<GoftinoManager>();
            Assert.True(EngineHost.RunUntil(() => SelvoroManager.Instance.userData.localData.goftinodata?.chatId is { Length: > 0 }, Frames));
            // Thirty frames pass before the operator's answer is added, so the answer arrives
            // after the chat was opened on this visit.
            EngineHost.RunUntil(() => false, 30);
            JsonObject opened = Assert.Single(Chats());
            lock (server.State.SupportChats)
                opened["messages"].AsArray().Add(new JsonObject { ["message_id"] = "op1", ["sender"] = new JsonObject { ["from"] = "operator", ["id"] = "operator" },
                    ["date"] = DateTime.UtcNow.ToString("o"), ["content"] = "hello", ["type"] = "text", ["is_seen"] = false });
            EngineHost.FixedStep = 0.5f;
            // Two bubbles: the greeting and the operator's answer.
            try { Assert.True(EngineHost.RunUntil(() => Bubbles(chat) == 2, Frames)); }
            finally { EngineHost.FixedStep = 0f; }
        }

        [Fact]
        public void C8_a_bug_report_from_the_side_menu_reaches_the_server_with_its_category()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            menu.menuButton.onClick.Invoke();
            menu.menuItemReportBugButton.onClick.Invoke();
            ReportBugPanel report = ReportBugPanel.Instance;
            Assert.True(report.ReportPanelBug.activeSelf && report.centerPanel01.activeSelf);
            // One button for the general categories, then one a category.
            Assert.True(EngineHost.RunUntil(() => report.reportBugCategoryButtonList.Count == 1, Frames));
            report.reportBugCategoryButtonList[0].reportBugCategoryButton.onClick.Invoke();
            Assert.True(report.centerPanel02.activeSelf);
            ReportBugCategoryDescriptionButton payment = report.reportBugCategoryDescriptionButtonList
                .Single(b => b.reportBugCategoryDescriptionTextButton.text == "Payment");
            payment.reportBugCategoryDescriptionButton.onClick.Invoke();
            Assert.True(report.centerPanel03.activeSelf);
            report.descriptionInputField.text = "coins missing";
            report.contactInputField.text = "me@example.org";
            report.centerPanel03DescriptionSendButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => !report.ReportPanelBug.activeSelf, Frames));
            // Single also shows that only one report was sent for the player.
            JsonObject sent = Locked(s => s.Reports.Single(b => (int)b["userId"] == Me));
            // The Payment description is sent as categoryId 2.
            Assert.Equal(2, (int)sent["categoryId"]);
            Assert.Equal("coins missing", sent["body"].ToString());
        }

        [Fact]
        public void C8_feedback_after_no_to_the_rating_prompt_reaches_the_server()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            RateUsPopup rate = UiManager.Instance.Panels.OfType<RateUsPopup>().First();
            // The played-game counter is set before the menu is left, so the return through the
            // settings brings up the rating prompt checked below.
            SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter = 7;
            menu.menuButton.onClick.Invoke();
            menu.menuItemSettingButton.onClick.Invoke();
            EngineHost.Step();
            UiManager.Instance.ActivePanel.BtnGoBack.onClick.Invoke();
            Assert.True(rate.askFeelingPopup.activeSelf);
            rate.askFeelingNoButton.onClick.Invoke();
            PostCommentPanel form = null;
            Assert.True(EngineHost.RunUntil(() => (form = UnityEngine.Object.FindFirstObjectByType<PostCommentPanel>()) != null, Frames));
            // A frame passes before the form's fields are used.
            EngineHost.Step();
            form.postCommentDescriptionInputField.text = "more games";
            form.postCommentSendButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => form.postCommentSuccessPopUpPanel.activeSelf, Frames));
            // The feedback is stored as a report in the NewComment category, with the typed text
            // as its body.
            Assert.Equal("more games", Locked(s => s.Reports.Single(b => (int)b["userId"] == Me && (int)b["categoryId"] == (int)ReportCategoryType.NewComment))["body"].ToString());
            form.postCommentSuccessPopUpPanelDoneButton.onClick.Invoke();
            // !form is true once Unity has destroyed the form, which the done button must bring
            // about.
            Assert.True(EngineHost.RunUntil(() => !form, Frames));
        }

        [Fact]
        public void C8_the_contact_page_opens_its_links_and_the_support_tab_and_the_settings_open_the_help_panel()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            menu.menuButton.onClick.Invoke();
            menu.menuItemContactButton.onClick.Invoke();
            Assert.True(Shows(PanelType.PanelContact22));
            EngineHost.Step();
            var contact = (ContactPanel)UiManager.Instance.ActivePanel;
            // URLs opened earlier in the session are skipped by counting only from here.
            int before = Application.OpenedURLs.Count;
            foreach (Button link in new[] { contact.phoneButton, contact.telegramButton, contact.emailButton, contact.siteButton, contact.discordButton })
                link.onClick.Invoke();
            string[] opened = Application.OpenedURLs.Skip(before).ToArray();
            // Five buttons are clicked but four URLs are expected; with the phone first and the
            // email third, the link that opens nothing comes after the email.
            Assert.Equal(4, opened.Length);
            Assert.StartsWith("tel:", opened[0]);
            // The mail link carries the player's id in its subject.
            Assert.StartsWith("mailto:support@site.example?subject=userid:" + Me + "%20", opened[2]);
            contact.supportButton.onClick.Invoke();
            // The contact page's support button must return to the main menu with the support tab
            // showing.
            Assert.True(EngineHost.RunUntil(() => AtMainMenu() && menu.supportPanel.activeInHierarchy, Frames));
            // The settings hub's ask-question button: the help panel, and back to the hub.
            menu.menuButton.onClick.Invoke();
            menu.menuItemSettingButton.onClick.Invoke();
            EngineHost.Step();
            var hub = (PanelSettingApplication)UiManager.Instance.ActivePanel;
            hub.BtnAskQuestion.onClick.Invoke();
            Assert.True(Shows(PanelType.Help));
            UiManager.Instance.ActivePanel.BtnGoBack.onClick.Invoke();
            // Going back from Help must land on the settings hub, not the main menu.
            Assert.True(Shows(PanelType.Panel_Setting));
        }
    }
}
