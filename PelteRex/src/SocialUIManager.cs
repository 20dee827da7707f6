using System;
using System.Collections.Generic;
using Selvoro.Model.Social;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The social hub's conversation list. Each time it is shown it loads the conversations
/// (GET /api/v2/conversations) into one ConversationUIItem row each, in the server's order, and
/// keeps the rows in step with the chat: a new or changed conversation or message moves its row to
/// the top, a peer who left is marked, and a deleted conversation loses its row.
/// </summary>
public class SocialUIManager : PanelBase
{
    public ChatPageController chatPageController;
    [SerializeField] private Transform conversationContainer;
    [SerializeField] private ConversationUIItem conversationPrefab;
    /// <summary>The exit overlay shared by the rows' delete menus.</summary>
    [SerializeField] private Button menuExitButton;

    private readonly Dictionary<long, ConversationUIItem> rows = new Dictionary<long, ConversationUIItem>();

    private void OnEnable()
    {
        LoadConversations();
    }

    /// <summary>On failure the rows already shown stay.</summary>
    public async void LoadConversations()
    {
        List<ConversationDto> list = await new SocialFeaturesApi(SelvoroManager.Instance).GetConversations();
        if (this == null || list == null) return;
        foreach (ConversationUIItem row in rows.Values)
            if (row != null) Destroy(row.gameObject);
        rows.Clear();
        // Walked from the end because each row goes to the top.
        for (int i = list.Count - 1; i >= 0; i--)
            if (list[i] != null && !list[i].IsDeleted) AddOrUpdateConversation(list[i]);
    }

    public void AddOrUpdateConversation(ConversationDto data)
    {
        if (!rows.TryGetValue(data.Id, out ConversationUIItem row) || row == null)
            rows[data.Id] = row = Instantiate(conversationPrefab, conversationContainer);
        row.Setup(data, menuExitButton);
        row.transform.SetAsFirstSibling();
    }

    /// <summary>A message read at once (its chat is open) leaves the unread count as it was.</summary>
    public void ShowLastMessage(MessageDto message, bool read)
    {
        if (!rows.TryGetValue(message.ConversationId, out ConversationUIItem row) || row == null || row._currentData == null)
            return;
        DateTime? sentAt = DateTime.TryParse(message.SentAt, out DateTime parsed) ? parsed : (DateTime?)null;
        row.UpdateLastMessage(StickerMessageRules.Preview(message.TypeId, message.Sticker, message.Body),
            row._currentData.UnreadCount + (read ? 0 : 1), sentAt);
        row.transform.SetAsFirstSibling();
    }

    public void MarkPeerLeft(long conversationId)
    {
        if (rows.TryGetValue(conversationId, out ConversationUIItem row) && row != null && row._currentData != null)
            row._currentData.PeerLeft = true;
    }

    public void RemoveConversation(long conversationId)
    {
        if (rows.TryGetValue(conversationId, out ConversationUIItem row) && row != null)
            Destroy(row.gameObject);
        rows.Remove(conversationId);
    }
}
