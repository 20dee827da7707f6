/*
 * Supplies the wildbg engine with its contact and race weight files from a fixed folder under
 * StreamingAssets. TryLoadFromDisk reads both synchronously when they exist as plain files and
 * returns false otherwise. On false, the LoadFromPackage coroutine can fetch them through
 * UnityWebRequest instead. Both paths return early once the engine is ready. Failed and Error are
 * cleared by a successful load and set only when the coroutine cannot read a file.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loads the two network weight files required by the wildbg engine from StreamingAssets.
/// </summary>
public static class WildBgClientWeights
{
    public static bool Failed { get; private set; }
    public static string Error { get; private set; }

    public static bool TryLoadFromDisk()
    {
        if (WildBgEngine.IsReady)
            return true;

        string contact = DiskPath("contact.onnx");
        string race = DiskPath("race.onnx");
        // If either file is missing, this returns false without touching Failed or Error.
        if (!File.Exists(contact) || !File.Exists(race))
            return false;

        WildBgEngine.UseWeights(File.ReadAllBytes(contact), File.ReadAllBytes(race));
        Failed = false;
        Error = null;
        return true;
    }

    public static IEnumerator LoadFromPackage()
    {
        if (WildBgEngine.IsReady)
            yield break;

        byte[] contact = null;
        byte[] race = null;
        string contactError = null;
        string raceError = null;
        // The reads run one after another, and each callback writes to a local, so a failed read
        // leaves its array null.
        yield return Read("contact.onnx", value => contact = value, message => contactError = message);
        yield return Read("race.onnx", value => race = value, message => raceError = message);

        if (contact == null || race == null)
        {
            Failed = true;
            // The contact error takes precedence over the race error, and a fixed message covers a
            // null array that has no message.
            Error = contactError ?? raceError ?? "شبکه wildbg از StreamingAssets خوانده نشد.";
            SelvoroLog.Error(Error);
            yield break;
        }

        WildBgEngine.UseWeights(contact, race);
        Failed = false;
        Error = null;
    }

    private static IEnumerator Read(string fileName, Action<byte[]> onBytes, Action<string> onError)
    {
        string url = PackageUrl(fileName);
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            // A missing download handler counts as a failure, just like an unsuccessful result.
            if (request.result != UnityWebRequest.Result.Success || request.downloadHandler == null)
            {
                onError(fileName + ": " + request.error);
                yield break;
            }
            onBytes(request.downloadHandler.data);
        }
    }

    private static string DiskPath(string fileName)
    {
        return Path.Combine(Application.streamingAssetsPath, "BackGammonBotTrain_wild", fileName);
    }

    private static string PackageUrl(string fileName)
    {
        // Backslashes become forward slashes and a trailing slash is ensured, so
        // "C:\g\StreamingAssets" yields "C:/g/StreamingAssets/BackGammonBotTrain_wild/race.onnx".
        string root = Application.streamingAssetsPath.Replace('\\', '/');
        if (!root.EndsWith("/"))
            root += "/";
        return root + "BackGammonBotTrain_wild/" + fileName;
    }
}
