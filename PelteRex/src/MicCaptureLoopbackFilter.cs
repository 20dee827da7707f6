using System;
using UnityEngine;

/// <summary>
/// Sets speaker/headphone output from the microphone history of <see cref="Source"/>
/// using a fixed delay. Outputs silence while no source is assigned.
/// </summary>
[DefaultExecutionOrder(1000)]
public sealed class MicCaptureLoopbackFilter : MonoBehaviour
{
    public MicCaptureLevelMeter Source;

    public int DelayMs = 120;
    public float Gain = 0.55f;

    int _outputSampleRate = 48000;

    void Awake()
    {
        CacheOutputSampleRate();
    }

    public void CacheOutputSampleRate()
    {
        _outputSampleRate = MediaStreamController.SafeOutputSampleRate();
    }

    /// <summary>
    /// Runs on the audio thread and replaces whatever output was in data.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        if (Source == null)
        {
            // Silence instead of passing through, so nothing plays while unassigned.
            if (data != null) Array.Clear(data, 0, data.Length);
            return;
        }
        int fs = _outputSampleRate;
        // Rates under 8000 Hz are treated as invalid and replaced with 48000.
        if (fs < 8000) fs = 48000;
        // Delay is capped at 2000 ms; the default 120 ms at 48000 Hz is 5760 samples.
        int ds = Mathf.Clamp(DelayMs, 0, 2000) * fs / 1000;
        Source.FillPlayback(data, channels, ds, Gain);
    }
}
