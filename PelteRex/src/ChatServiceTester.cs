/*
 * Runs a fixed suite of checks against each enabled chat storage backend in turn, switching the
 * shared ChatStorageManager before each suite and logging combined totals at the end. Start drives
 * RunAllTests once per backend, and RunAllTests fetches the active IChatStorageService and passes
 * it to seven test methods in a fixed order. Every test clears the storage first, so each one
 * starts from an empty store whatever ran before it. All checks go through Assert, which bumps the
 * pass and fail counters shared by both backends instead of stopping on failure.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using DG.Tweening;
using System;

/// <summary>
/// Test script to verify that SQLite and JSON storage work correctly and give the same results.
/// </summary>
public class ChatServiceTester : MonoBehaviour
{
    [Header("Test Config")]
    [SerializeField] private bool runOnStart = true;
    [SerializeField] private bool testSQLite = true;
    [SerializeField] private bool testJSON = true;

    /// <summary>
    /// Must be assigned in the inspector; RunAllTests uses it directly to switch backends and fetch
    /// the service.
    /// </summary>
    [SerializeField] private ChatStorageManager storageManager;

    /// <summary>
    /// These count individual assertions, not test methods, and are never reset, so the final line
    /// sums both backends; for example, one failing check in each backend shows as 2 failed.
    /// </summary>
    private int passCount;
    private int failCount;

    private void Start()
    {
        if (!runOnStart) return;
        
        // SQLite runs first, and SwitchStorage replaces the active service, so when both flags are
        // set the manager is left on the JSON backend afterwards.
        if (testSQLite) RunAllTests(StorageType.SQLite);
        if (testJSON) RunAllTests(StorageType.Json);
        
        SelvoroLog.Log("══════════════════════════════════════");
        SelvoroLog.Log($"  FINAL RESULT: ✅ {passCount} passed, ❌ {failCount} failed");
        SelvoroLog.Log("══════════════════════════════════════");
    }

    private void RunAllTests(StorageType type)
    {
        SelvoroLog.Log($"\n══════════════════════════════════════");
        SelvoroLog.Log($"  TESTING: {type}");
        SelvoroLog.Log($"══════════════════════════════════════");

        // Switch to storage type
        storageManager.SwitchStorage(type);
        // Storage returns null when the newly created service did not initialize; that counts as
        // one failure and skips the whole suite for this type.
        var storage = storageManager.Storage;

        if (storage == null)
        {
            SelvoroLog.Error($"[Test] Failed to initialize {type} storage!");
            failCount++;
            return;
        }

        // Clear all test data to start clean
        storage.ClearAll();

        // Test 1: Save and read message
        Test_SaveAndRead(storage, type);

        // Test 2: Pagination (load older messages)
        Test_Pagination(storage, type);

        // Test 3: Update message status
        Test_UpdateStatus(storage, type);

        // Test 4: Sync timestamps
        Test_SyncTimestamp(storage, type);

        // Test 5: Delete old messages
        Test_DeleteOld(storage, type);

        // Test 6: Clear all
        Test_ClearAll(storage, type);

        // Test 7: Performance (500 messages)
        Test_Performance(storage, type);

        SelvoroLog.Log($"[{type}] All tests completed.\n");
    }

    // ══════════════════════════════════════════
    // TEST CASES
    // ══════════════════════════════════════════

    private void Test_SaveAndRead(IChatStorageService storage, StorageType type)
    {
        // Clearing first makes the counts and ordering below depend only on the messages this test
        // saves.
        storage.ClearAll();
        var prefix = $"[{type}][SaveAndRead]";

        // Save 3 messages
        var msg1 = MakeMessage("chat_1", "user_A", "Alice", "Hello!", 1000);
        var msg2 = MakeMessage("chat_1", "user_B", "Bob", "Hi there!", 2000);
        var msg3 = MakeMessage("chat_2", "user_A", "Alice", "Different chat", 3000);

        // SaveMessage is expected to write the generated Id back onto the passed object, since the
        // Id checks below read msg1 and msg2 themselves, not the loaded copies.
        storage.SaveMessage(msg1);
        storage.SaveMessage(msg2);
        storage.SaveMessage(msg3);

        // Read chat_1 — should have 2 messages
        var messages = storage.GetMessages("chat_1", 30);
        // Expects filtering by ChatId and ascending timestamp order: chat_1 holds msg1 at 1000 and
        // msg2 at 2000, so Hello! comes first, and msg3 belongs to chat_2 and must not appear.
        Assert(messages.Count == 2, $"{prefix} chat_1 should have 2 messages, got {messages.Count}");
        Assert(messages[0].Content == "Hello!", $"{prefix} First message should be 'Hello!'");
        Assert(messages[1].Content == "Hi there!", $"{prefix} Second message should be 'Hi there!'");

        // Read chat_2 — should have 1 message
        var chat2Messages = storage.GetMessages("chat_2", 30);
        Assert(chat2Messages.Count == 1, $"{prefix} chat_2 should have 1 message, got {chat2Messages.Count}");

        // Verify Id was auto-generated
        Assert(msg1.Id > 0, $"{prefix} msg1.Id should be > 0, got {msg1.Id}");
        Assert(msg2.Id > 0, $"{prefix} msg2.Id should be > 0, got {msg2.Id}");
        Assert(msg1.Id != msg2.Id, $"{prefix} msg1 and msg2 should have different Ids");

        SelvoroLog.Log($"{prefix} ✅ PASSED");
    }

    private void Test_Pagination(IChatStorageService storage, StorageType type)
    {
        storage.ClearAll();
        var prefix = $"[{type}][Pagination]";

        // Save 10 messages with ascending timestamps
        var messages = new List<ChatMessage>();
        for (int i = 1; i <= 10; i++)
            messages.Add(MakeMessage("chat_page", "user_A", "Alice", $"Msg {i}", i * 1000));
        
        // Saved as one batch through SaveMessages, unlike the other tests, so the bulk path is
        // exercised here.
        storage.SaveMessages(messages);

        // Load first 3 messages (most recent)
        var page1 = storage.GetMessages("chat_page", 3);
        // A limit returns the newest messages but still in ascending order: of timestamps 1000 to
        // 10000 the newest three are 8000, 9000 and 10000, that is Msg 8 to Msg 10.
        Assert(page1.Count == 3, $"{prefix} Should get 3 messages, got {page1.Count}");
        Assert(page1[0].Content == "Msg 8", $"{prefix} First should be 'Msg 8', got '{page1[0].Content}'");
        Assert(page1[2].Content == "Msg 10", $"{prefix} Last should be 'Msg 10', got '{page1[2].Content}'");

        // Load older messages before timestamp 8000
        var page2 = storage.GetMessages("chat_page", 3, 8000);
        // The third argument acts as an exclusive upper bound: before 8000 leaves 1000 to 7000,
        // whose newest three are Msg 5, 6 and 7, the page just older than page1.
        Assert(page2.Count == 3, $"{prefix} Should get 3 messages before ts 8000, got {page2.Count}");
        Assert(page2[0].Content == "Msg 5", $"{prefix} First should be 'Msg 5', got '{page2[0].Content}'");
        Assert(page2[2].Content == "Msg 7", $"{prefix} Last should be 'Msg 7', got '{page2[2].Content}'");

        SelvoroLog.Log($"{prefix} ✅ PASSED");
    }

    private void Test_UpdateStatus(IChatStorageService storage, StorageType type)
    {
        storage.ClearAll();
        var prefix = $"[{type}][UpdateStatus]";

        var msg = MakeMessage("chat_status", "user_A", "Alice", "Test msg", 5000);
        // Set to pending so it differs from the sent default of MakeMessage before the update.
        msg.Status = "pending";
        storage.SaveMessage(msg);
        
        // Read after saving, relying on SaveMessage having written the Id back onto msg.
        int msgId = msg.Id;
        Assert(msgId > 0, $"{prefix} Saved message should have valid Id");

        // Update status from "pending" to "delivered"
        bool result = storage.UpdateMessageStatus(msgId, "delivered");
        Assert(result, $"{prefix} UpdateMessageStatus should return true");

        // Verify
        var messages = storage.GetMessages("chat_status", 30);
        Assert(messages.Count == 1, $"{prefix} Should have 1 message");
        Assert(messages[0].Status == "delivered", $"{prefix} Status should be 'delivered', got '{messages[0].Status}'");

        // Try updating non-existent message
        bool fail = storage.UpdateMessageStatus(99999, "read");
        // After the clear only one message exists, so 99999 is expected to match no row and the
        // update must report false.
        Assert(!fail, $"{prefix} Should return false for non-existent message");

        SelvoroLog.Log($"{prefix} ✅ PASSED");
    }

    private void Test_SyncTimestamp(IChatStorageService storage, StorageType type)
    {
        storage.ClearAll();
        var prefix = $"[{type}][SyncTimestamp]";

        // Empty chat → 0
        long ts0 = storage.GetLastTimestamp("chat_sync");
        // A chat with no messages reports 0, which MigrateData also treats as nothing to copy.
        Assert(ts0 == 0, $"{prefix} Empty chat should return 0, got {ts0}");

        // Save messages (timestamp auto-tracked)
        storage.SaveMessage(MakeMessage("chat_sync", "user_A", "Alice", "First", 1000));
        storage.SaveMessage(MakeMessage("chat_sync", "user_A", "Alice", "Second", 5000));
        // Saved out of order so the check proves the largest timestamp is kept, not the last
        // written: 1000, 5000, 3000 must give 5000.
        storage.SaveMessage(MakeMessage("chat_sync", "user_A", "Alice", "Third", 3000));

        long ts = storage.GetLastTimestamp("chat_sync");
        Assert(ts == 5000, $"{prefix} Last timestamp should be 5000, got {ts}");

        // Updating the sync timestamp must not change the last message timestamp
        storage.UpdateSyncTimestamp("chat_sync", 5000);
        // 7000 is newer than any message, so if sync timestamps fed GetLastTimestamp the result
        // would become 7000; the assert requires it to stay at 5000.
        storage.UpdateSyncTimestamp("chat_sync", 7000);
        
        long tsAfter = storage.GetLastTimestamp("chat_sync");
        Assert(tsAfter == 5000, $"{prefix} Message timestamp should still be 5000, got {tsAfter}");

        SelvoroLog.Log($"{prefix} ✅ PASSED");
    }

    private void Test_DeleteOld(IChatStorageService storage, StorageType type)
    {
        storage.ClearAll();
        var prefix = $"[{type}][DeleteOld]";

        // Save 10 messages
        for (int i = 1; i <= 10; i++)
            storage.SaveMessage(MakeMessage("chat_del", "user_A", "Alice", $"Msg {i}", i * 1000));

        // Keep only 3 most recent
        storage.DeleteOldMessages("chat_del", 3);

        var remaining = storage.GetMessages("chat_del", 100);
        // DeleteOldMessages keeps the given number of newest messages in the chat: of Msg 1 to Msg
        // 10 only 8000, 9000 and 10000 remain, and the read limit of 100 keeps paging from capping
        // the count.
        Assert(remaining.Count == 3, $"{prefix} Should have 3 messages, got {remaining.Count}");
        Assert(remaining[0].Content == "Msg 8", $"{prefix} Oldest remaining should be 'Msg 8', got '{remaining[0].Content}'");
        Assert(remaining[2].Content == "Msg 10", $"{prefix} Newest should be 'Msg 10', got '{remaining[2].Content}'");

        SelvoroLog.Log($"{prefix} ✅ PASSED");
    }

    private void Test_ClearAll(IChatStorageService storage, StorageType type)
    {
        storage.ClearAll();
        var prefix = $"[{type}][ClearAll]";

        // Add some data
        storage.SaveMessage(MakeMessage("chat_clear", "user_A", "Alice", "Test", 1000));
        // Sync data is written as well so the clear acts on more than messages; GetLastTimestamp
        // afterwards must read 0.
        storage.UpdateSyncTimestamp("chat_clear", 1000);

        // Clear
        storage.ClearAll();

        var messages = storage.GetMessages("chat_clear", 30);
        Assert(messages.Count == 0, $"{prefix} Should have 0 messages after clear, got {messages.Count}");
        
        long ts = storage.GetLastTimestamp("chat_clear");
        Assert(ts == 0, $"{prefix} Timestamp should be 0 after clear, got {ts}");

        SelvoroLog.Log($"{prefix} ✅ PASSED");
    }

    private void Test_Performance(IChatStorageService storage, StorageType type)
    {
        storage.ClearAll();
        var prefix = $"[{type}][Performance]";
        
        // Timestamps start at the current Unix time in milliseconds and rise by 1 per message,
        // giving 500 distinct ascending values.
        int count = 500;
        var messages = new List<ChatMessage>();
        for (int i = 0; i < count; i++)
            messages.Add(MakeMessage("chat_perf", "user_A", "Alice", $"Performance test message number {i}", 
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + i));

        // Write
        var sw = Stopwatch.StartNew();
        // One Stopwatch is restarted for each phase; the timings are only logged, never asserted,
        // so a slow backend still passes.
        storage.SaveMessages(messages);
        sw.Stop();
        long writeMs = sw.ElapsedMilliseconds;

        // Read (all)
        sw.Restart();
        // The limit equals count so the whole chat is read back; the update loop below takes Ids
        // from loaded[0] to loaded[49] of this read.
        var loaded = storage.GetMessages("chat_perf", count);
        sw.Stop();
        long readMs = sw.ElapsedMilliseconds;

        Assert(loaded.Count == count, $"{prefix} Should read {count} messages, got {loaded.Count}");

        // Update status (first 50)
        sw.Restart();
        // Return values are ignored here; this loop only measures update time.
        for (int i = 0; i < 50; i++)
            storage.UpdateMessageStatus(loaded[i].Id, "read");
        sw.Stop();
        long updateMs = sw.ElapsedMilliseconds;

        SelvoroLog.Log($"{prefix} Write {count}: {writeMs}ms | Read {count}: {readMs}ms | Update 50: {updateMs}ms");
        SelvoroLog.Log($"{prefix} ✅ PASSED");
    }

    // ══════════════════════════════════════════
    // HELPERS
    // ══════════════════════════════════════════

    private ChatMessage MakeMessage(string chatId, string senderId, string senderName, string content, long timestamp)
    {
        // Fills every field the tests read, fixing ChatType, MessageType and Status to private,
        // text and sent, and leaves Id at its default for the storage to assign.
        return new ChatMessage
        {
            ChatId = chatId,
            ChatType = "private",
            SenderId = senderId,
            SenderName = senderName,
            Content = content,
            MessageType = "text",
            Timestamp = timestamp,
            Status = "sent"
        };
    }

    /// <summary>
    /// Never throws or stops a test, so later checks still run after a failure; the per-test PASSED
    /// lines are logged anyway, and only the error lines and the final totals show failures.
    /// </summary>
    private void Assert(bool condition, string message)
    {
        if (condition)
        {
            passCount++;
        }
        else
        {
            failCount++;
            SelvoroLog.Error($"❌ ASSERT FAILED: {message}");
        }
    }
}
