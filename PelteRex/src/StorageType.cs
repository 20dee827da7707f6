/// <summary>
/// The offline chat store's backends: SqliteStorageService and JsonStorageService.
/// </summary>
public enum StorageType
{
    SQLite,
    Json,
}
