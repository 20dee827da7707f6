using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The offline chat store as one JSON file, ChatStorage/chat.json under persistentDataPath: Init
/// reads it, changes are kept in memory and Close writes them out. Messages get ids from 1 up;
/// the store keeps copies, so callers' objects never change it behind its back.
/// </summary>
public class JsonStorageService : IChatStorageService
{
    [Serializable]
    private class Store
    {
        public int LastId;
        public List<ChatMessage> Messages = new List<ChatMessage>();
        public List<SyncInfo> Sync = new List<SyncInfo>();
    }

    private static string FilePath => Path.Combine(Application.persistentDataPath, "ChatStorage", "chat.json");
    private Store store;
    private bool dirty;

    public string StorageType => "JSON";
    public bool IsInitialized => store != null;

    public void Init()
    {
        store = (File.Exists(FilePath) ? Serializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null) ?? new Store();
        dirty = false;
    }

    public void Close()
    {
        if (store != null && dirty)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, Serializer.Serialize(store));
        }
        store = null;
    }

    private static ChatMessage Copy(ChatMessage m) => new ChatMessage
    {
        Id = m.Id, ChatId = m.ChatId, ChatType = m.ChatType, SenderId = m.SenderId, SenderName = m.SenderName,
        Content = m.Content, MessageType = m.MessageType, Timestamp = m.Timestamp, Status = m.Status,
    };

    public void SaveMessage(ChatMessage msg)
    {
        msg.Id = ++store.LastId;
        store.Messages.Add(Copy(msg));
        dirty = true;
    }

    public void SaveMessages(List<ChatMessage> messages)
    {
        foreach (ChatMessage msg in messages) SaveMessage(msg);
    }

    /// <summary>The newest limit messages (older than beforeTimestamp when it is above 0), oldest first.</summary>
    public List<ChatMessage> GetMessages(string chatId, int limit = 30, long beforeTimestamp = 0L)
    {
        return store.Messages
            .Where(m => m.ChatId == chatId && (beforeTimestamp <= 0 || m.Timestamp < beforeTimestamp))
            .OrderByDescending(m => m.Timestamp).ThenByDescending(m => m.Id).Take(limit)
            .Reverse().Select(Copy).ToList();
    }

    public bool UpdateMessageStatus(int messageId, string newStatus)
    {
        ChatMessage msg = store.Messages.Find(m => m.Id == messageId);
        if (msg == null) return false;
        msg.Status = newStatus;
        dirty = true;
        return true;
    }

    /// <summary>The newest message's time in the chat, 0 when it has none; the sync time plays no part.</summary>
    public long GetLastTimestamp(string chatId)
    {
        return store.Messages.Where(m => m.ChatId == chatId).Select(m => m.Timestamp).DefaultIfEmpty(0L).Max();
    }

    public void UpdateSyncTimestamp(string chatId, long timestamp)
    {
        SyncInfo info = store.Sync.Find(s => s.ChatId == chatId);
        if (info == null) store.Sync.Add(info = new SyncInfo { ChatId = chatId });
        info.LastSyncedTimestamp = timestamp;
        dirty = true;
    }

    /// <summary>Keeps the chat's newest keepCount messages.</summary>
    public void DeleteOldMessages(string chatId, int keepCount)
    {
        var keep = new HashSet<int>(GetMessages(chatId, keepCount).Select(m => m.Id));
        store.Messages.RemoveAll(m => m.ChatId == chatId && !keep.Contains(m.Id));
        dirty = true;
    }

    public void ClearAll()
    {
        store = new Store();
        dirty = true;
    }
}
