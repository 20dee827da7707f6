/*
 * Reads and writes chat messages through the manager's active storage: loading logs one line per
 * stored message, and sending only saves a new pending message stamped with the current UTC time
 * in milliseconds.
 */
using UnityEngine;

using TMPro;


public class ChatUI : MonoBehaviour
{

    [SerializeField] private ChatStorageManager storageManager;
    public void LoadMessages(string chatId)
    {
        var messages = storageManager.Storage.GetMessages(chatId);
        foreach (var msg in messages)
        {
            SelvoroLog.Log("Chat message loaded.");
        }
    }

    public void SendMessage(string chatId, string content)
    {
        var msg = new ChatMessage
        {
            ChatId = chatId,
            Content = content,
            Status = "pending",
            Timestamp = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };

        // Save to storage first (offline-first approach)
        storageManager.Storage.SaveMessage(msg);
    }
}
