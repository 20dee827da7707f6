/*
 * Measures the audio that passes through this component's filter: each block sets Peak and Rms,
 * and once EnsureRingBuffer has run, it is also downmixed to mono into a two-second ring.
 * FillPlayback reads that ring some samples behind the write head, which is how
 * MicCaptureLoopbackFilter plays the history back. Writer and reader share _ring and _write under
 * _ringLock. Until the ring exists, only levels are measured and playback is silent.
 */
using System;
using UnityEngine;

/// <summary>
/// Measures peak/RMS of the audio passing through and keeps a mono history
/// (see <see cref="MicCaptureLoopbackFilter"/> for delayed playback).
/// </summary>
[DefaultExecutionOrder(-1000)]
public sealed class MicCaptureLevelMeter : MonoBehaviour
{
    /// <summary>
    /// These are written on each audio block; volatile makes a read from another thread see the
    /// latest block's values.
    /// </summary>
    public volatile float Peak;
    public volatile float Rms;

    private readonly object _ringLock = new object();
    private float[] _ring;
    private int _write;

    /// <summary>
    /// Allocates once: later calls return early, so the ring and its write position are not reset.
    /// </summary>
    public void EnsureRingBuffer()
    {
        if (_ring != null) return;
        int fs = MediaStreamController.SafeOutputSampleRate();
        // Two seconds of mono history at the output rate, e.g. 48000 Hz gives 96000 samples.
        _ring = new float[fs * 2];
        _write = 0;
    }

    /// <summary>
    /// Writes delayed mono history into the playback buffer (loopback).
    /// </summary>
    public void FillPlayback(float[] dest, int channels, int delaySamples, float gain)
    {
        if (dest == null || dest.Length == 0) return;
        if (_ring == null)
        {
            Array.Clear(dest, 0, dest.Length);
            return;
        }

        if (channels < 1) channels = 1;
        // The delay is clamped below the ring length so the read start always falls inside the
        // ring.
        delaySamples = Mathf.Clamp(delaySamples, 0, _ring.Length - 1);
        if (gain < 0f) gain = 0f;

        lock (_ringLock)
        {
            // Only whole frames are written; if dest.Length is not a multiple of channels, the
            // trailing samples are left unchanged.
            int frames = dest.Length / channels;
            // Starts reading delaySamples (at least one block) behind the write head, e.g. write
            // 100 and delay 5760 in a 96000 ring reads from 90340.
            int idx = _write - Mathf.Min(Mathf.Max(delaySamples, frames), _ring.Length - 1);
            // A negative start wraps to the end of the ring, as in the example above.
            if (idx < 0) idx += _ring.Length;

            for (int f = 0; f < frames; f++)
            {
                // One mono sample is scaled by gain and copied to every channel of the frame.
                float s = _ring[idx] * gain;
                idx++;
                if (idx >= _ring.Length) idx = 0;
                int o = f * channels;
                for (int ch = 0; ch < channels; ch++)
                    dest[o + ch] = s;
            }
        }
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        if (data == null || data.Length == 0)
        {
            Peak = 0f;
            Rms = 0f;
            return;
        }

        if (channels < 1) channels = 1;

        // The peak is the largest absolute sample, and RMS is taken over all interleaved samples
        // of every channel together.
        float peak = 0f;
        double sumSq = 0.0;
        for (int i = 0; i < data.Length; i++)
        {
            float v = data[i];
            float a = v < 0f ? -v : v;
            if (a > peak) peak = a;
            sumSq += (double)v * v;
        }

        Peak = peak;
        Rms = (float)Math.Sqrt(sumSq / data.Length);

        // Without a ring, the block still updates the levels but is not recorded.
        if (_ring == null) return;

        lock (_ringLock)
        {
            int frames = data.Length / channels;
            for (int f = 0; f < frames; f++)
            {
                float sum = 0f;
                int o = f * channels;
                for (int ch = 0; ch < channels; ch++)
                    sum += data[o + ch];
                // Each frame stores the mean of its channels, e.g. stereo 0.2 and 0.4 store 0.3.
                _ring[_write] = sum / channels;
                _write++;
                if (_write >= _ring.Length) _write = 0;
            }
        }
    }
}
