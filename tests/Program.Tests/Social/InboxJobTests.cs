/*
 * Drives the inbox through the player's own taps against the served session. The first test edits
 * the server's first inbox entry for the player, waits for the main menu's red dot, opens the
 * message, and checks the detail text and the server's read flag. The second test marks that entry
 * as a banner and checks it shows at launch, stays away on a return to the main menu, and shows
 * again after a reboot.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class InboxJobTests : SocialSession
    {
        [Fact]
        public void C7_the_inbox_lists_opens_a_message_and_clears_the_red_dot()
        {
            Boot(Serve());
            PlayToMainMenu();
            // Locked edits the shared server state; one text item of type 1 on the first entry
            // supplies the body the detail panel must show.
            Locked(s => s.Inbox[Me][0]["listItem"] = new JsonArray(new JsonObject { ["type"] = 1, ["value"] = "Good luck" }));
            // The red dot is searched among inactive children too, since it stays hidden until an
            // unread entry arrives.
            GameObject dot = Object.FindFirstObjectByType<InboxRedDotManager>().GetComponentsInChildren<Transform>(true).First(t => t.name == "redDot").gameObject;
            Assert.True(EngineHost.RunUntil(() => dot.activeSelf, Frames));
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.menuButton.onClick.Invoke();
            menu.menuItemInboxButton.onClick.Invoke();
            InboxItemUI row = null;
            // The row is captured inside the wait so later checks use the same object;
            // SingleOrDefault keeps the wait going while there is no row and throws if several
            // appear.
            Assert.True(EngineHost.RunUntil(() => (row = menu.inboxPanel.GetComponentsInChildren<InboxItemUI>().SingleOrDefault()) != null, Frames));
            Assert.Contains(row.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>(true), t => t.text == "Welcome");
            ButtonOf(row, "button").onClick.Invoke();
            InboxDetailPanel detail = menu.inboxPanel.GetComponentInChildren<InboxDetailPanel>(true);
            Assert.True(EngineHost.RunUntil(() => detail.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>().Any(t => t.text == "Good luck")
                && detail.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>().Any(t => t.text == "Welcome") && !dot.activeSelf, Frames));
            // The list fades out under the detail, its rows with it.
            Assert.True(EngineHost.RunUntil(() => !row.gameObject.activeInHierarchy, Frames));
            // The read flag is checked on the server copy, so opening the message must have
            // reported it back.
            Assert.True(Locked(s => s.Inbox[Me][0]["isRead"].GetValue<bool>()));
        }

        /// <summary>
        /// Only active popups whose title reads Welcome count, so an inactive popup left in the
        /// scene does not.
        /// </summary>
        static bool BannerShown() => Object.FindObjectsByType<BannerPopup>(FindObjectsSortMode.None).Any(b => b.gameObject.activeInHierarchy
            && b.transform.Find("titleText").GetComponent<TMPro.TMP_Text>().text == "Welcome");

        // A banner row (category 10) shows once a launch: not when the player comes back to the main menu, again at the next launch.
        [Fact]
        public void C7_an_inbox_banner_shows_once_a_launch()
        {
            Boot(Serve());
            PlayToMainMenu();
            Locked(s => s.Inbox[Me][0]["category"] = 10);
            Assert.True(EngineHost.RunUntil(BannerShown, Frames));
            Object.FindObjectsByType<BannerPopup>(FindObjectsSortMode.None).First(b => b.gameObject.activeInHierarchy)
                .transform.Find("backgroundButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => !BannerShown(), Frames));
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.menuItemProfileButton_InProfileImage.onClick.Invoke();
            EngineHost.Step();
            UiManager.Instance.ActivePanel.BtnGoBack.onClick.Invoke();
            // Going back from the profile may land on the main menu or on the rating popup, and
            // either is accepted.
            Assert.True(Shows(PanelType.PanelMainMenu20) || Shows(PanelType.PopupRateUs23));
            // The main menu's backup check runs 2 s after it shows, then waits 1.5 s to fetch: six seconds pass with no banner.
            Assert.False(EngineHost.RunUntil(BannerShown, 6 * 60));

            ProgramStart.GameStart.Unload();
            // Boot reuses the same server instead of a new Serve(), so the next launch sees the
            // same entry still marked category 10.
            Boot(server);
            PlayToMainMenu();
            Assert.True(EngineHost.RunUntil(BannerShown, Frames));
        }
    }
}
