/*
 * Drives the player's chat through the UI against the served session while a Peer acts as the
 * other user over HTTP. One test covers opening, reading, sending, editing, reporting and live
 * updates. Another covers the twelve-hour edit limit along with reply, copy and delete, and a
 * third covers a conversation removed from the server. Bubble text is read back through Bubbles,
 * and server effects are checked through Locked on the shared state.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UIKit.Samples;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    // C1-C9: from the start, acting as the player does.
    public sealed class SocialJobTests : SocialSession
    {
        // The chat's bubbles, newest first.
        static string[] Bubbles(ChatPageController chat) => Enumerable.Range(0, chat.NumberOfCellsInTableView(chat.tableView))
            .Select(i => chat.tableView.GetLoadedCell<ChatCell>(i)?.messageText.text).ToArray();

        [Fact]
        public void C1_a_conversation_opens_from_the_list_sends_edits_reports_and_updates_live()
        {
            Boot(Serve());
            var peer = new Peer(server, "peer");
            PlayToMainMenu();
            // The peer opens an instant conversation and sends one message before the list is
            // opened, so the player's row shows an unread badge.
            long id = peer.Call("POST", "/api/v2/conversations/instant", new JsonObject { ["userId"] = Me })["Id"].GetValue<long>();
            long hello = peer.Call("POST", $"/api/v2/conversations/{id}/messages", new JsonObject { ["body"] = "hello", ["typeId"] = 1 })["Id"].GetValue<long>();
            ConversationUIItem row = OpenChats(id);
            // Opening the list must not request messages for conversation 0, the id used before a
            // real one is known.
            Assert.False(Logged("conversations/0/messages"));
            Assert.Equal("user" + peer.Id, row.nameText.text);
            Assert.True(row.unreadBadgeObj.activeSelf);
            ButtonOf(row, "conversationUIItemButton").onClick.Invoke();
            ChatPageController chat = Object.FindFirstObjectByType<SocialUIManager>().chatPageController;
            // The table fills the screen, as the scene lays it out.
            ((RectTransform)chat.tableView.transform).sizeDelta = new Vector2(1080, 1920);
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "hello" }), Frames));
            Assert.Equal("user" + peer.Id, chat.conversationName.text);
            // The read pointer stored on the server for the player must reach hello's id, the
            // newest message, once the chat shows.
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.Conversations[id]["read"][Me.ToString()]?.GetValue<long>()) == hello, Frames));

            chat.inputField.text = "hi";
            chat.sendButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "hi", "hello" }), Frames));
            // The player edits the own message through its action panel.
            ButtonOf(chat.tableView.GetLoadedCell<ChatCell>(0), "bubbleButton").onClick.Invoke();
            Assert.True(chat.actionPanel.gameObject.activeInHierarchy);
            chat.actionPanel.editButton.onClick.Invoke();
            Assert.Equal("hi", chat.inputField.text);
            chat.inputField.text = "hi there";
            chat.sendButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "hi there", "hello" }), Frames));
            // The peer's history shows that the edit replaced the body on the server rather than
            // adding a message: two entries, newest first.
            JsonArray history = peer.Call("GET", $"/api/v2/conversations/{id}/messages?before=0&size=150")["Messages"].AsArray();
            Assert.Equal(new[] { "hi there", "hello" }, history.Select(m => m["Body"].ToString()));
            // Reports the peer's message.
            ButtonOf(chat.tableView.GetLoadedCell<ChatCell>(1), "bubbleButton").onClick.Invoke();
            // Cell 1 is the peer's hello; its action panel hides the edit button because the
            // message is not the player's.
            Assert.False(chat.actionPanel.editButton.gameObject.activeSelf);
            chat.actionPanel.reportButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.Reports.Any(r => r["messageId"]?.GetValue<long>() == hello)), Frames));

            // The peer's new, edited and deleted messages reach the open chat over the socket.
            long live = peer.Call("POST", $"/api/v2/conversations/{id}/messages", new JsonObject { ["body"] = "live", ["typeId"] = 1 })["Id"].GetValue<long>();
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "live", "hi there", "hello" }), Frames));
            peer.Call("PUT", $"/api/v2/conversations/{id}/messages/{live}", new JsonObject { ["newBody"] = "live!" });
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "live!", "hi there", "hello" }), Frames));
            // The peer's edit is shown, not confirmed to the player as the player's own.
            Assert.False(Toasted("پیام با موفقیت ویرایش شد!"));
            peer.Call("DELETE", $"/api/v2/conversations/{id}/messages/{hello}");
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "live!", "hi there" }), Frames));
            // The peer leaves: the chat turns read-only.
            peer.Call("DELETE", $"/api/v2/conversations/{id}");
            Assert.True(EngineHost.RunUntil(() => !chat.sendButton.interactable && !chat.inputField.interactable, Frames));
        }

        // Reply, copy and delete through a bubble's action panel; an own message older than 12 hours is not edited.
        [Fact]
        public void C1_the_player_replies_copies_deletes_and_edits_only_within_twelve_hours()
        {
            Boot(Serve());
            var peer = new Peer(server, "peer");
            PlayToMainMenu();
            long id = peer.Call("POST", "/api/v2/conversations/instant", new JsonObject { ["userId"] = Me })["Id"].GetValue<long>();
            // The old message is written straight into the server's list with SentAt 13 hours
            // back, one hour past the limit; Locked needs a result, hence the return 0.
            Locked(s => { s.Messages[id].Add(new JsonObject { ["Id"] = s.NextId(), ["SenderId"] = Me, ["ConversationId"] = id, ["typeId"] = 1, ["Body"] = "old",
                ["SentAt"] = System.DateTime.UtcNow.AddHours(-13).ToString("o"), ["IsDeleted"] = false }); return 0; });
            long hello = peer.Call("POST", $"/api/v2/conversations/{id}/messages", new JsonObject { ["body"] = "hello", ["typeId"] = 1 })["Id"].GetValue<long>();
            ChatPageController chat = Open(OpenChats(id), id);
            ((RectTransform)chat.tableView.transform).sizeDelta = new Vector2(1080, 1920);
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "hello", "old" }), Frames));
            ChatCell Cell(int i) => chat.tableView.GetLoadedCell<ChatCell>(i);

            // Cell 1 is old (newest first: hello, old); the edit is refused with a toast and the
            // input stays empty.
            ButtonOf(Cell(1), "bubbleButton").onClick.Invoke();
            chat.actionPanel.editButton.onClick.Invoke();
            Assert.True(Toasted("امکان ویرایش پیام بعد از ۱۲ ساعت وجود ندارد.") && chat.inputField.text == "");

            ButtonOf(Cell(0), "bubbleButton").onClick.Invoke();
            chat.actionPanel.copyButton.onClick.Invoke();
            Assert.Equal("hello", UniClipboard.GetText());
            // Each action starts from a fresh tap on the bubble that opens its action panel.
            ButtonOf(Cell(0), "bubbleButton").onClick.Invoke();
            chat.actionPanel.replyButton.onClick.Invoke();
            Assert.True(chat.replyPreviewRoot.activeSelf);
            chat.inputField.text = "yes";
            chat.sendButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "yes", "hello", "old" }), Frames));
            // The reply is checked on the server's last message, whose ReplyToMessageId must be
            // hello's id.
            Assert.Equal(hello, Locked(s => s.Messages[id].Last()["ReplyToMessageId"].GetValue<long>()));

            ButtonOf(Cell(0), "bubbleButton").onClick.Invoke();
            chat.actionPanel.deleteButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Bubbles(chat).SequenceEqual(new[] { "hello", "old" }), Frames));
            // On the server the deleted message stays in the list with IsDeleted true, while the
            // chat drops its bubble.
            Assert.True(Locked(s => s.Messages[id].Last()["IsDeleted"].GetValue<bool>()));
        }

        // A conversation gone from the server: the next send is answered 404/2020, which closes the chat and drops its row.
        [Fact]
        public void A_conversation_gone_from_the_server_closes_on_the_next_send()
        {
            Boot(Serve());
            var peer = new Peer(server, "peer");
            PlayToMainMenu();
            long id = peer.Call("POST", "/api/v2/conversations/instant", new JsonObject { ["userId"] = Me })["Id"].GetValue<long>();
            ConversationUIItem row = OpenChats(id);
            ChatPageController chat = Open(row, id);
            // Waits until the message panel shows, so the send below comes from an open chat.
            Assert.True(EngineHost.RunUntil(() => chat.panelMessage.activeSelf, Frames));
            // The && short-circuits, so messages are removed only if the conversation was there to
            // remove.
            Locked(s => s.Conversations.Remove(id) && s.Messages.Remove(id));
            chat.inputField.text = "anyone?";
            chat.sendButton.onClick.Invoke();
            // row == null uses Unity's overloaded comparison, which is true once the row's object
            // is destroyed; CurrentConversationId 0 means no chat is open.
            Assert.True(EngineHost.RunUntil(() => chat.CurrentConversationId == 0 && !chat.panelMessage.activeSelf && row == null, Frames));
        }
    }
}
