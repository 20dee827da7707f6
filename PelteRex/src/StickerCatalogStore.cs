/*
 * Keeps sticker picker data for each mode in a JSON file under the app's persistent data folder,
 * so it can be read back later. Save turns the pack-id-to-stickers dictionary into a list of
 * PackStickers entries. TryLoad returns that list as it is and leaves any rebuilding of a
 * dictionary to the caller. Both methods find the file through PathFor and catch their own
 * exceptions: a failed read returns false and a failed write is skipped, each with a warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selvoro.Model.Sticker;
using UnityEngine;

/// <summary>
/// Disk cache for picker catalog, one file per mode.
///
/// Layout under persistentDataPath/StickerCache/
///   catalog-{mode}.json
/// </summary>
public static class StickerCatalogStore
{
    private const string FolderName = "StickerCache";

    /// <summary>
    /// On true, all four outputs are non-null, and any section missing from the file comes back as
    /// an empty list. On false, all four are null.
    /// </summary>
    public static bool TryLoad(string mode,
        out List<StickerPackSummary> packs,
        out List<StickerCard> recents,
        out List<StickerCard> favorites,
        out List<PackStickers> packStickers)
    {
        packs = null;
        recents = null;
        favorites = null;
        packStickers = null;

        try
        {
            string path = PathFor(mode);
            if (!File.Exists(path))
                return false;

            string json = File.ReadAllText(path);
            FileBody body = Serializer.Deserialize<FileBody>(json);
            // A file that parses to null is treated like a missing file.
            if (body == null)
                return false;

            packs = body.packs ?? new List<StickerPackSummary>();
            recents = body.recents ?? new List<StickerCard>();
            favorites = body.favorites ?? new List<StickerCard>();
            packStickers = body.packStickers ?? new List<PackStickers>();
            return true;
        }
        catch (Exception e)
        {
            SelvoroLog.Warning("[Sticker] Catalog disk read failed: " + e.Message);
            return false;
        }
    }

    public static void Save(string mode,
        List<StickerPackSummary> packs,
        List<StickerCard> recents,
        List<StickerCard> favorites,
        IReadOnlyDictionary<int, List<StickerCard>> packStickers)
    {
        try
        {
            // A null dictionary is saved as an empty packStickers list.
            var packList = new List<PackStickers>();
            if (packStickers != null)
            {
                foreach (var kv in packStickers)
                    packList.Add(new PackStickers { packId = kv.Key, stickers = kv.Value });
            }

            var body = new FileBody
            {
                packs = packs,
                recents = recents,
                favorites = favorites,
                packStickers = packList
            };

            string json = Serializer.Serialize(body);
            string path = PathFor(mode);
            string dir = Path.GetDirectoryName(path);
            // The cache folder is created on the first save for any mode.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // Overwrites the whole file for this mode, so each save replaces all four sections
            // together.
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {
            SelvoroLog.Warning("[Sticker] Catalog disk write skipped: " + e.Message);
        }
    }

    private static string PathFor(string mode)
    {
        // Example: " Normal " becomes "normal", and null or blank also becomes "normal", so these
        // share catalog-normal.json. Characters not allowed in file names are replaced with '_',
        // so "a/b" becomes "a_b".
        string m = string.IsNullOrWhiteSpace(mode) ? "normal" : mode.Trim().ToLowerInvariant();
        foreach (char bad in Path.GetInvalidFileNameChars())
            m = m.Replace(bad, '_');

        return Path.Combine(Application.persistentDataPath, FolderName, "catalog-" + m + ".json");
    }

    [Serializable]
    private class FileBody
    {
        public List<StickerPackSummary> packs;
        public List<StickerCard> recents;
        public List<StickerCard> favorites;
        public List<PackStickers> packStickers;
    }

    /// <summary>
    /// Public, unlike FileBody, because TryLoad hands these entries to callers through its
    /// packStickers output.
    /// </summary>
    [Serializable]
    public class PackStickers
    {
        public int packId;
        public List<StickerCard> stickers;
    }
}
