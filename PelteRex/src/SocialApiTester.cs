/*
 * Unity component whose context-menu entries each call one SocialFeaturesApi method and write the
 * outcome to SelvoroLog with a tester prefix. The inspector fields conversationID and messageID
 * pick the target for the message and member tests, and selvoroManager is passed to the lazily
 * built API. Each test is async void, so it runs detached from the menu click and no caller
 * receives its exceptions.
 */
using System.Collections.Generic;
using Selvoro;
using Selvoro.Model.Social;
using UnityEngine;

public class SocialApiTester : MonoBehaviour
{
    /// <summary>
    /// Target conversation for the messages, send, edit, delete, read and members tests; set it in
    /// the inspector before running them.
    /// </summary>
    public long conversationID;
    /// <summary>
    /// Message targeted by the edit and delete tests.
    /// </summary>
    public long messageID;
    public SelvoroManager selvoroManager;
    /// <summary>
    /// Cached API instance; it stays null until the SocialApi property first builds it.
    /// </summary>
    private SocialFeaturesApi _socialApi;
    /// <summary>
    /// The API is created lazily on first use, so selvoroManager must be assigned before any test
    /// runs.
    /// </summary>
    private SocialFeaturesApi SocialApi => _socialApi ?? (_socialApi = new SocialFeaturesApi(selvoroManager));


    [ContextMenu("Test Get Conversations")]
    public async void TestGetConversations()
    {
        var list = await SocialApi.GetConversations();
        // Null means the request failed; an empty list still logs a count of 0.
        if (list != null)
        {
            LogDebug($"Received {list.Count} conversations.");
            foreach (var c in list)
            {
                LogDebug($"Conv: {c.Id} - {c.Name}");
            }
        }
        else
        {
            LogDebug("Failed to get conversations.");
        }
    }

    [ContextMenu("Test Create Conversation")]
    public async void TestCreateConversation()
    {
        // The conversation type and member id are fixed in code, so change them here to create a
        // conversation with someone else.
        var request = new CreateConversationRequest
        {
            typeId = 1,
            memberIds = new List<int> { -2147480757 }
        };
        var created = await SocialApi.CreateConversation(request);
        if (created != null)
        {
            LogDebug($"Created conversation {created.Id}");
        }
        else
        {
            LogDebug("Create failed");
        }
    }

    [ContextMenu("Test Get Messages")]
    public async void TestGetMessages()
    {
        // Asks for up to 20 messages with beforeId 0; a null response or message list logs
        // nothing.
        var response = await SocialApi.GetMessages(conversationID, 0, 20);
        if (response?.Messages != null)
        {
            LogDebug($"Got {response.Messages.Count} messages");
        }
    }

    [ContextMenu("Test Send Message")]
    public async void TestSendMessage()
    {
        var request = new SendMessageRequest
        {
            body = "Hello from refactored API!",
            typeId = 1
        };
        var msg = await SocialApi.SendMessage(conversationID, request);
        // Only success is logged; a null result leaves no output.
        if (msg != null)
        {
            LogDebug($"Sent message {msg.Id}");
        }
    }

    [ContextMenu("Test Edit Message")]
    public async void TestEditMessage()
    {
        var request = new EditMessageRequest { newBody = "Edited text" };
        // Only success is logged; a null result leaves no output.
        var edited = await SocialApi.EditMessage(conversationID, messageID, request);
        if (edited != null)
        {
            LogDebug($"Edited message {edited.Id}");
        }
    }

    [ContextMenu("Test Delete Message")]
    public async void TestDeleteMessage()
    {
        var ok = await SocialApi.DeleteMessage(conversationID, messageID);
        LogDebug(ok ? "Deleted" : "Delete failed");
    }

    [ContextMenu("Test Read Conversation")]
    public async void TestReadConversation()
    {
        var ok = await SocialApi.ReadConversation(conversationID);
        LogDebug(ok ? "Marked read" : "Failed");
    }

    [ContextMenu("Test Get Conversation Members")]
    public async void TestGetConversationMembers()
    {
        var members = await SocialApi.GetConversationMembers(conversationID);
        if (members != null)
        {
            foreach (var m in members)
            {
                LogDebug($"Member {m.id}: {m.username}");
            }
        }
    }

    /// <summary>
    /// The test output, on the log.
    /// </summary>
    private static void LogDebug(string message)
    {
        SelvoroLog.Log("[SocialApiTester] " + message);
    }
}
