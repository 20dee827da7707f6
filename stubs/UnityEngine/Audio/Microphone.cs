// Stand-in for UnityEngine.Microphone and AudioSettings: a device is not rebuilt. One microphone is listed;
// it records while the voice client's MicrophoneSource captures from it, and nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        static readonly HashSet<string> recording = new HashSet<string>();
        public static string[] devices { get; } = { "Microphone" };
        public static bool IsRecording(string deviceName) => deviceName != null && recording.Contains(deviceName);
        public static void End(string deviceName) { if (deviceName != null) recording.Remove(deviceName); }
        internal static void Begin(string deviceName) { if (deviceName != null) recording.Add(deviceName); }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}
