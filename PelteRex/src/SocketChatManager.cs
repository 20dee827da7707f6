using Selvoro.Model.Social;
using UnityEngine;

/// <summary>
/// Hands the one-to-one chat's socket events to the open chat and to the conversation list:
/// SendMessageFromServer (a new message), UpdateMessage (an edited or deleted one), and
/// AddConversation / UpdateConversation (a new or changed conversation; a deleted one is removed
/// and closed, and a peer who left turns the open chat read-only). Payload 0 is the MessageDto or
/// ConversationDto as JSON.
/// </summary>
public class SocketChatManager : MonoBehaviour
{
    public ChatPageController chatPageController;
    [SerializeField] private SocialUIManager socialUIManager;

    private void OnEnable()
    {
        Network.SocketServiceLocator.GetObserverRegistry?.RegisterGlobalHandler(HandleData);
    }

    private void OnDisable()
    {
        if (Network.SocketServiceLocator.TryGetObserverRegistry(out var registry))
            registry.UnregisterGlobalHandler(HandleData);
    }

    private void HandleData(ObjectForSend packet)
    {
        if (packet == null || packet.objectData == null || packet.objectData.Count == 0) return;
        ChatPageController chat = chatPageController;
        long openId = chat != null ? chat.CurrentConversationId : 0;
        switch (packet.todoEnum)
        {
            case ObjectForSend.TodoEnum.SendMessageFromServer:
                MessageDto message = Serializer.Deserialize<MessageDto>(packet.objectData[0]);
                if (message == null) return;
                if (chat != null) chat.AddReceivedMessage(message);
                if (socialUIManager != null) socialUIManager.ShowLastMessage(message, message.ConversationId == openId);
                break;
            case ObjectForSend.TodoEnum.UpdateMessage:
                MessageDto changed = Serializer.Deserialize<MessageDto>(packet.objectData[0]);
                if (changed == null || chat == null) return;
                if (changed.IsDeleted) chat.RemoveDeletedMessage(changed.Id, changed.ConversationId);
                else if (changed.ConversationId == openId) chat.UpdateEditedMessage(changed);
                break;
            case ObjectForSend.TodoEnum.AddConversation:
            case ObjectForSend.TodoEnum.UpdateConversation:
                ConversationDto conversation = Serializer.Deserialize<ConversationDto>(packet.objectData[0]);
                if (conversation == null) return;
                if (conversation.IsDeleted)
                {
                    if (chat != null && conversation.Id == openId) chat.CloseConversation();
                    if (socialUIManager != null) socialUIManager.RemoveConversation(conversation.Id);
                    return;
                }
                if (socialUIManager != null) socialUIManager.AddOrUpdateConversation(conversation);
                if (chat != null && conversation.Id == openId) chat.UpdatePeerLeft(conversation.PeerLeft);
                break;
        }
    }
}
