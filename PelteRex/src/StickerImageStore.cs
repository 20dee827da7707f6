/*
 * Stores downloaded image bytes on disk, one file per URL, under
 * `persistentDataPath/StickerImages`. The file name is a truncated SHA-256 of the full URL plus
 * the extension taken from the URL path. I/O errors are logged and swallowed: reads report a miss
 * and writes are skipped. Writes go to a temporary file that is then moved into place, so the
 * final path holds either no file or a complete one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Disk cache for downloaded sticker images.
/// </summary>
public static class StickerImageStore
{
    private const string FolderName = "StickerImages";

    public static bool TryRead(string imageUrl, out byte[] bytes)
    {
        bytes = null;
        if (string.IsNullOrWhiteSpace(imageUrl))
            return false;

        try
        {
            var path = PathFor(imageUrl);
            if (!File.Exists(path))
                return false;

            bytes = File.ReadAllBytes(path);
            if (bytes != null && bytes.Length > 0)
                return true;

            // A zero-length file is deleted and treated as a miss, so the caller downloads again.
            File.Delete(path);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning($"[Sticker] Image disk read failed: {ex.Message}", null, nameof(TryRead));
        }

        // Also reached after an exception, so callers never receive partly read bytes.
        bytes = null;
        return false;
    }

    public static void Save(string imageUrl, byte[] bytes)
    {
        if (string.IsNullOrWhiteSpace(imageUrl) || bytes == null || bytes.Length == 0)
            return;

        try
        {
            var path = PathFor(imageUrl);
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            var tmp = path + ".tmp";
            File.WriteAllBytes(tmp, bytes);
            // The two-argument `File.Move` throws when the destination exists, so the old file
            // must be removed first.
            if (File.Exists(path))
                File.Delete(path);
            File.Move(tmp, path);
        }
        catch (Exception ex)
        {
            SelvoroLog.Warning($"[Sticker] Image disk write skipped: {ex.Message}", null, nameof(Save));
        }
    }

    private static string PathFor(string imageUrl)
    {
        var ext = ".img";
        if (Uri.TryCreate(imageUrl, UriKind.Absolute, out var uri))
        {
            var tail = Path.GetExtension(uri.AbsolutePath);
            if (!string.IsNullOrEmpty(tail) && tail.Length <= 6)
                ext = tail.ToLowerInvariant();
        }

        return Path.Combine(Application.persistentDataPath, FolderName, Hash(imageUrl) + ext);
    }

    private static string Hash(string value)
    {
        using (var sha = SHA256.Create())
        {
            var raw = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
            var sb = new StringBuilder(16);
            // The first 8 of the 32 digest bytes give a 16-character lowercase hex name.
            for (var i = 0; i < 8; i++)
                sb.Append(raw[i].ToString("x2"));
            return sb.ToString();
        }
    }
}
