using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Inbox images by URL: downloaded once through AppApi, decoded to a Sprite and kept for the
/// session. Calls for a URL already on its way share that download. Null for an empty URL or a
/// failed download, which is tried again on the next call.
/// </summary>
public static class InboxImageCache
{
    private static readonly Dictionary<string, Task<Sprite>> Sprites = new Dictionary<string, Task<Sprite>>();

    public static Task<Sprite> LoadSpriteAsync(string url)
    {
        if (string.IsNullOrEmpty(url)) return Task.FromResult<Sprite>(null);
        if (!Sprites.TryGetValue(url, out Task<Sprite> task) || (task.IsCompleted && (!task.IsCompletedSuccessfully || task.Result == null)))
            Sprites[url] = task = DownloadAsync(url);
        return task;
    }

    private static async Task<Sprite> DownloadAsync(string url)
    {
        AppApi api = SelvoroManager.Instance != null ? SelvoroManager.Instance.appApi : null;
        byte[] bytes = api != null ? await api.DownloadImageAsync(url) : null;
        if (bytes == null || bytes.Length == 0)
        {
            SelvoroLog.Warning($"[InboxImageCache] Download failed url={url}");
            return null;
        }
        return Utility.ByteToSprite(bytes);
    }
}
