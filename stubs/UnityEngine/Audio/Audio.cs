// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener): nothing is heard. A source keeps its settings;
// after Play it reports isPlaying until Stop, or until its clip's length (divided by |pitch|) has elapsed in real time
// unless it loops; a one-shot keeps isPlaying true for its clip's length. Clips keep the sample data given to SetData.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] data = Array.Empty<float>();

        protected AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels < 1 || frequency < 1) throw new ArgumentException("invalid clip format");
            return new AudioClip
            {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        // offsetSamples counts sample frames; the data is interleaved by channel.
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start > this.data.Length) return false;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start > this.data.Length) return false;
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        float volumeValue = 1f;
        bool playing;
        float playEnd, oneShotEnd;

        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool ignoreListenerPause { get; set; }

        public bool isPlaying => (playing && (loop || Time.realtimeSinceStartup < playEnd)) || Time.realtimeSinceStartup < oneShotEnd;

        static float Duration(AudioClip c, float pitch) =>
            c == null ? 0f : pitch == 0f ? float.PositiveInfinity : c.length / Math.Abs(pitch);

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            playEnd = Time.realtimeSinceStartup + Duration(clip, pitch);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotEnd = Math.Max(oneShotEnd, Time.realtimeSinceStartup + Duration(clip, pitch));
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = 0f;
        }

        // As in the engine: a temporary object holding a source plays the clip and is destroyed when it ends.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }

    public class AudioListener : Behaviour
    {
        static float volumeValue = 1f;

        public static float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public static bool pause { get; set; }
    }
}
