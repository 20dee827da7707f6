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
            Locked(s => s.Inbox[Me][0]["listItem"] = new JsonArray(new JsonObject { ["type"] = 1, ["value"] = "Good luck" }));
            GameObject dot = Object.FindFirstObjectByType<InboxRedDotManager>().GetComponentsInChildren<Transform>(true).First(t => t.name == "redDot").gameObject;
            Assert.True(EngineHost.RunUntil(() => dot.activeSelf, Frames));
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.menuButton.onClick.Invoke();
            menu.menuItemInboxButton.onClick.Invoke();
            InboxItemUI row = null;
            Assert.True(EngineHost.RunUntil(() => (row = menu.inboxPanel.GetComponentsInChildren<InboxItemUI>().SingleOrDefault()) != null, Frames));
            Assert.Contains(row.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>(true), t => t.text == "Welcome");
            ButtonOf(row, "button").onClick.Invoke();
            InboxDetailPanel detail = menu.inboxPanel.GetComponentInChildren<InboxDetailPanel>(true);
            Assert.True(EngineHost.RunUntil(() => detail.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>().Any(t => t.text == "Good luck")
                && detail.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>().Any(t => t.text == "Welcome") && !dot.activeSelf, Frames));
            Assert.True(Locked(s => s.Inbox[Me][0]["isRead"].GetValue<bool>()));
        }
    }
}
