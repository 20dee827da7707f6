/*
 * Init opens one connection to chat.db and creates the schema if it is missing. Every other method
 * builds a parameterised command on that connection through Command and runs it at once, so Init
 * must come first and Close ends all access. Messages are read and trimmed by Timestamp with Id as
 * the tiebreak. SyncInfo holds one row per chat, kept current by an upsert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

/// <summary>
/// The offline chat store in a SQLite database, chat.db under persistentDataPath: table Messages
/// (auto-increment Id, indexed by chat and time) and table SyncInfo (each chat's last synced
/// time). Every call goes straight to the database.
/// </summary>
public class SqliteStorageService : IChatStorageService
{
    private const string Columns = "Id, ChatId, ChatType, SenderId, SenderName, Content, MessageType, Timestamp, Status";
    /// <summary>
    /// Null before Init and after Close, which is what IsInitialized reports.
    /// </summary>
    private SqliteConnection db;

    public string StorageType => "SQLite";
    public bool IsInitialized => db != null;

    public void Init()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        db = new SqliteConnection("Data Source=" + Path.Combine(Application.persistentDataPath, "chat.db"));
        db.Open();
        // IF NOT EXISTS lets Init run again on an existing database without error. The (ChatId,
        // Timestamp) index serves the per-chat ordered reads and deletes below.
        Run("CREATE TABLE IF NOT EXISTS Messages (Id INTEGER PRIMARY KEY AUTOINCREMENT, ChatId TEXT, ChatType TEXT, " +
            "SenderId TEXT, SenderName TEXT, Content TEXT, MessageType TEXT, Timestamp INTEGER, Status TEXT);" +
            "CREATE INDEX IF NOT EXISTS IX_Messages_Chat ON Messages (ChatId, Timestamp);" +
            "CREATE TABLE IF NOT EXISTS SyncInfo (ChatId TEXT PRIMARY KEY, LastSyncedTimestamp INTEGER);");
    }

    public void Close()
    {
        db?.Dispose();
        db = null;
    }

    /// <summary>
    /// Values are bound as parameters, never spliced into the SQL, and a null value becomes DBNull
    /// so it is stored as SQL NULL.
    /// </summary>
    private SqliteCommand Command(string sql, params (string name, object value)[] args)
    {
        SqliteCommand cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return cmd;
    }

    /// <summary>
    /// Returns the number of rows affected.
    /// </summary>
    private int Run(string sql, params (string name, object value)[] args)
    {
        using SqliteCommand cmd = Command(sql, args);
        return cmd.ExecuteNonQuery();
    }

    public void SaveMessage(ChatMessage msg)
    {
        using SqliteCommand cmd = Command(
            "INSERT INTO Messages (ChatId, ChatType, SenderId, SenderName, Content, MessageType, Timestamp, Status) " +
            "VALUES ($chat, $type, $sender, $name, $content, $kind, $ts, $status); SELECT last_insert_rowid();",
            ("$chat", msg.ChatId), ("$type", msg.ChatType), ("$sender", msg.SenderId), ("$name", msg.SenderName),
            ("$content", msg.Content), ("$kind", msg.MessageType), ("$ts", msg.Timestamp), ("$status", msg.Status));
        // The trailing SELECT returns the new row's Id as a 64-bit integer, which is narrowed to
        // int and written back into msg.
        msg.Id = (int)(long)cmd.ExecuteScalar();
    }

    /// <summary>One transaction for the whole list.</summary>
    public void SaveMessages(List<ChatMessage> messages)
    {
        using SqliteTransaction tx = db.BeginTransaction();
        // If any insert throws, the transaction is disposed without a commit and rolled back, but
        // earlier messages keep the Ids already written into them.
        foreach (ChatMessage msg in messages) SaveMessage(msg);
        tx.Commit();
    }

    /// <summary>The newest limit messages (older than beforeTimestamp when it is above 0), oldest first.</summary>
    public List<ChatMessage> GetMessages(string chatId, int limit = 30, long beforeTimestamp = 0L)
    {
        using SqliteCommand cmd = Command(
            $"SELECT * FROM (SELECT {Columns} FROM Messages WHERE ChatId = $chat AND ($before <= 0 OR Timestamp < $before) " +
            "ORDER BY Timestamp DESC, Id DESC LIMIT $limit) ORDER BY Timestamp, Id",
            ("$chat", chatId), ("$before", beforeTimestamp), ("$limit", limit));
        // The inner query picks the newest rows, newest first with Id breaking ties, and the outer
        // query flips them to ascending. Example: timestamps 10, 20, 30, 40 with limit 2 and
        // beforeTimestamp 35 select 30 and 20, and come back as 20, 30.
        var list = new List<ChatMessage>();
        using SqliteDataReader r = cmd.ExecuteReader();
        while (r.Read())
        {
            // Column indexes follow the Columns list, whose order the outer SELECT * keeps.
            list.Add(new ChatMessage
            {
                Id = r.GetInt32(0), ChatId = Text(r, 1), ChatType = Text(r, 2), SenderId = Text(r, 3), SenderName = Text(r, 4),
                Content = Text(r, 5), MessageType = Text(r, 6), Timestamp = r.GetInt64(7), Status = Text(r, 8),
            });
        }
        return list;
    }

    /// <summary>
    /// NULL text columns come back as null instead of throwing.
    /// </summary>
    private static string Text(SqliteDataReader r, int i) => r.IsDBNull(i) ? null : r.GetString(i);

    public bool UpdateMessageStatus(int messageId, string newStatus)
    {
        // Returns true only when a message with that Id existed.
        return Run("UPDATE Messages SET Status = $status WHERE Id = $id", ("$status", newStatus), ("$id", messageId)) > 0;
    }

    /// <summary>The newest message's time in the chat, 0 when it has none; the sync time plays no part.</summary>
    public long GetLastTimestamp(string chatId)
    {
        using SqliteCommand cmd = Command("SELECT IFNULL(MAX(Timestamp), 0) FROM Messages WHERE ChatId = $chat", ("$chat", chatId));
        // IFNULL makes a chat with no messages return 0, and SQLite hands the integer back as a
        // long.
        return (long)cmd.ExecuteScalar();
    }

    public void UpdateSyncTimestamp(string chatId, long timestamp)
    {
        // excluded refers to the row that failed to insert, so a chat already present only gets
        // its time replaced.
        Run("INSERT INTO SyncInfo (ChatId, LastSyncedTimestamp) VALUES ($chat, $ts) " +
            "ON CONFLICT(ChatId) DO UPDATE SET LastSyncedTimestamp = excluded.LastSyncedTimestamp",
            ("$chat", chatId), ("$ts", timestamp));
    }

    /// <summary>Keeps the chat's newest keepCount messages.</summary>
    public void DeleteOldMessages(string chatId, int keepCount)
    {
        // Ranks rows by Timestamp then Id, as GetMessages does. A keepCount of 0 empties the chat,
        // and a negative one, which SQLite treats as no limit, deletes nothing.
        Run("DELETE FROM Messages WHERE ChatId = $chat AND Id NOT IN " +
            "(SELECT Id FROM Messages WHERE ChatId = $chat ORDER BY Timestamp DESC, Id DESC LIMIT $keep)",
            ("$chat", chatId), ("$keep", keepCount));
    }

    public void ClearAll()
    {
        // Removes rows only; the tables and index stay, and AUTOINCREMENT keeps counting from the
        // old highest Id.
        Run("DELETE FROM Messages; DELETE FROM SyncInfo;");
    }
}
