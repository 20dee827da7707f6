/*
 * Owns the single active IChatStorageService for chat, creating it from a per-type factory table
 * and closing the previous one whenever the backend changes. Awake builds the configured backend,
 * SwitchStorage and InitService replace it at runtime, and OnDestroy closes it. Callers reach it
 * through Storage, which returns null until the service reports initialized. MigrateData copies
 * messages and last timestamps chat by chat between any two registered backends.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the active storage backend for chat.
/// 
/// Usage:
///   storageManager.Storage.SaveMessage(msg);
///   storageManager.SwitchStorage(StorageType.Json);
///   storageManager.MigrateData(StorageType.SQLite, StorageType.Json, chatIds);
/// </summary>
public class ChatStorageManager : MonoBehaviour
{
    [Header("Storage Configuration")]
    [SerializeField] private StorageType activeStorageType;

    /// <summary>Currently active storage service.</summary>
    public IChatStorageService Storage
    {
        get
        {
            // Returns null instead of the service when none exists or it is not initialized, so
            // callers must check before use.
            if (activeService == null || !activeService.IsInitialized)
            {
                SelvoroLog.Error("[StorageManager] Storage is not initialized!");
                return null;
            }
            return activeService;
        }
    }

    /// <summary>Currently active storage type.</summary>
    public StorageType ActiveType => activeStorageType;

    private IChatStorageService activeService;
    private readonly Dictionary<StorageType, System.Func<IChatStorageService>> factories;

    public ChatStorageManager()
    {
        // A new backend needs an entry here; InitService and MigrateData reject any type without
        // one.
        factories = new Dictionary<StorageType, System.Func<IChatStorageService>>
        {
            { StorageType.SQLite, () => new SqliteStorageService() },
            { StorageType.Json,   () => new JsonStorageService() },
        };
    }

    private void Awake()
    {
        InitService(activeStorageType);
    }

    private void OnDestroy()
    {
        activeService?.Close();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Only the JSON backend is cycled through Close and Init when the app pauses; other
        // backends stay open, and resuming does nothing.
        if (pauseStatus && activeService is JsonStorageService)
        {
            activeService.Close();
            activeService.Init();
        }
    }

    /// <summary>
    /// Initialize or switch to a specific storage backend.
    /// </summary>
    public void InitService(StorageType type)
    {
        // The old service is closed before the type is checked, so an unregistered type leaves
        // activeService pointing at the closed instance and activeStorageType unchanged.
        activeService?.Close();

        if (!factories.ContainsKey(type))
        {
            SelvoroLog.Error($"[StorageManager] No factory registered for type: {type}");
            return;
        }

        activeStorageType = type;
        activeService = factories[type]();
        activeService.Init();
        SelvoroLog.Log($"[StorageManager] Active storage: {activeService.StorageType}");
    }

    /// <summary>
    /// Hot-swap to a different storage backend at runtime.
    /// </summary>
    public void SwitchStorage(StorageType newType)
    {
        // The same type with an uninitialized service falls through and is rebuilt; any other type
        // always creates a new instance.
        if (newType == activeStorageType && (activeService?.IsInitialized ?? false))
        {
            SelvoroLog.Log($"[StorageManager] Already using {newType}");
            return;
        }

        SelvoroLog.Log($"[StorageManager] Switching: {activeStorageType} → {newType}");
        InitService(newType);
    }

    /// <summary>
    /// Migrate data from one storage backend to another.
    /// </summary>
    public void MigrateData(StorageType from, StorageType to, List<string> chatIds)
    {
        if (!factories.ContainsKey(from) || !factories.ContainsKey(to))
        {
            SelvoroLog.Error("[StorageManager] Invalid storage type for migration");
            return;
        }

        SelvoroLog.Log($"[StorageManager] Migrating: {from} → {to}");

        // Create temporary source instance
        IChatStorageService source;
        // The active service is reused when it matches and is ready, and so it is left open after
        // the copy while a temporary source is closed.
        if (from == activeStorageType && activeService?.IsInitialized == true)
        {
            source = activeService;
        }
        else
        {
            source = factories[from]();
            source.Init();
        }

        // Create target instance
        var target = factories[to]();
        target.Init();

        int totalMigrated = 0;
        foreach (var chatId in chatIds)
        {
            // int.MaxValue as the limit reads the whole chat into one list.
            var messages = source.GetMessages(chatId, int.MaxValue);
            if (messages.Count > 0)
            {
                target.SaveMessages(messages);
                totalMigrated += messages.Count;
                SelvoroLog.Log($"[StorageManager] Migrated {messages.Count} messages");
            }

            long ts = source.GetLastTimestamp(chatId);
            // A result of 0 means the chat has no messages, so no sync timestamp is written for
            // it.
            if (ts > 0) target.UpdateSyncTimestamp(chatId, ts);
        }

        if (source != activeService) source.Close();
        target.Close();

        SelvoroLog.Log($"[StorageManager] Migration complete! Total: {totalMigrated} messages");
    }
}
