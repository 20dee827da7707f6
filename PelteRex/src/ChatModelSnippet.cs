/*
 * Two [Serializable] plain data holders: one chat message's fields with a numeric timestamp, and
 * one chat's last-synced timestamp.
 */
using System;

[Serializable]
public class ChatMessage
{
    public int Id;
    public string ChatId;
    public string ChatType;
    public string SenderId;
    public string SenderName;
    public string Content;
    public string MessageType;
    public long Timestamp;
    public string Status;
}

[Serializable]
public class SyncInfo
{
    public string ChatId;
    public long LastSyncedTimestamp;
}
