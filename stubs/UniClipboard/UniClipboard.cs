// Stand-in for the UniClipboard plugin: the in-process clipboard, shared with GUIUtility.systemCopyBuffer.
using UnityEngine;

public static class UniClipboard
{
    public static void SetText(string value) { GUIUtility.systemCopyBuffer = value ?? ""; }
    public static string GetText() => GUIUtility.systemCopyBuffer;
}
