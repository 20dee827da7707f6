// Stand-in for the SelvaTo voice client SDK (rooms, participants, tracks, microphone): it connects to no one.
// Connect succeeds on the next frame with only the local participant (identity from the token's "sub"),
// raising ConnectionStateChanged then Connected; publishing the microphone track creates a local track
// publication that follows the track's mute; Disconnect raises ConnectionStateChanged and Disconnected.
// No remote participant ever joins, so the remote events are never raised and no audio flows.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using SelvaTo.Proto;
using UnityEngine;

namespace SelvaTo
{
    public class RoomOptions
    {
        public bool AutoSubscribe { get; set; } = true;
        public bool Dynacast { get; set; }
        public bool AdaptiveStream { get; set; }
    }

    // The yield instruction Connect and PublishTrack hand back: waits until done; IsError tells the outcome.
    public class AsyncInstruction : CustomYieldInstruction
    {
        public bool IsDone { get; private set; }
        public bool IsError { get; private set; }
        public override bool keepWaiting => !IsDone;
        internal void Complete(bool error) { IsError = error; IsDone = true; }
    }

    public class Room
    {
        public event Action<IRemoteTrack, RemoteTrackPublication, RemoteParticipant> TrackSubscribed;
        public event Action<IRemoteTrack, RemoteTrackPublication, RemoteParticipant> TrackUnsubscribed;
        public event Action<RemoteTrackPublication, RemoteParticipant> TrackPublished;
        public event Action<Participant> ParticipantConnected;
        public event Action<Participant> ParticipantDisconnected;
        public event Action<Room> Connected;
        public event Action<Room> Disconnected;
        public event Action<Room> Reconnecting;
        public event Action<Room> Reconnected;
        public event Action<ConnectionState> ConnectionStateChanged;

        readonly Dictionary<string, RemoteParticipant> remoteParticipants = new Dictionary<string, RemoteParticipant>();
        int connectAttempt;

        public ConnectionState ConnectionState { get; private set; } = ConnectionState.ConnDisconnected;
        public LocalParticipant LocalParticipant { get; private set; }
        public IReadOnlyDictionary<string, RemoteParticipant> RemoteParticipants => remoteParticipants;

        public AsyncInstruction Connect(string url, string token, RoomOptions options)
        {
            var instruction = new AsyncInstruction();
            int attempt = ++connectAttempt;
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(token) || ConnectionState != ConnectionState.ConnDisconnected)
            {
                instruction.Complete(true);
                return instruction;
            }
            EngineHost.Post(() =>
            {
                // A Disconnect (or another Connect) since this call cancels it.
                if (attempt != connectAttempt) { instruction.Complete(true); return; }
                LocalParticipant = new LocalParticipant(this, IdentityOf(token));
                ConnectionState = ConnectionState.ConnConnected;
                ConnectionStateChanged?.Invoke(ConnectionState);
                Connected?.Invoke(this);
                instruction.Complete(false);
            });
            return instruction;
        }

        public void Disconnect()
        {
            connectAttempt++;
            if (ConnectionState == ConnectionState.ConnDisconnected) return;
            LocalParticipant?.tracks.Clear();
            ConnectionState = ConnectionState.ConnDisconnected;
            ConnectionStateChanged?.Invoke(ConnectionState);
            Disconnected?.Invoke(this);
        }

        static string IdentityOf(string token)
        {
            try
            {
                string payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["sub"] ?? "local";
            }
            catch (Exception) { return "local"; }
        }
    }

    public class Participant
    {
        public string Identity { get; }
        internal Participant(string identity) { Identity = identity; }
    }

    public class LocalParticipant : Participant
    {
        readonly Room room;
        internal readonly Dictionary<string, LocalTrackPublication> tracks = new Dictionary<string, LocalTrackPublication>();
        int published;

        internal LocalParticipant(Room room, string identity) : base(identity) { this.room = room; }

        public IReadOnlyDictionary<string, LocalTrackPublication> Tracks => tracks;

        public AsyncInstruction PublishTrack(LocalAudioTrack track, TrackPublishOptions options)
        {
            var instruction = new AsyncInstruction();
            EngineHost.Post(() =>
            {
                if (track == null || room.ConnectionState != ConnectionState.ConnConnected) { instruction.Complete(true); return; }
                string sid = "TR_" + (++published);
                tracks[sid] = new LocalTrackPublication(sid, track, options?.Source ?? TrackSource.SourceMicrophone);
                instruction.Complete(false);
            });
            return instruction;
        }

        public void UnpublishTrack(LocalAudioTrack track, bool stopOnUnpublish)
        {
            foreach (var pair in new List<KeyValuePair<string, LocalTrackPublication>>(tracks))
                if (pair.Value.Track == track) tracks.Remove(pair.Key);
        }
    }

    public class RemoteParticipant : Participant
    {
        internal RemoteParticipant(string identity) : base(identity) { }
        public IReadOnlyDictionary<string, RemoteTrackPublication> Tracks { get; } = new Dictionary<string, RemoteTrackPublication>();
    }

    public class LocalTrackPublication
    {
        public string Sid { get; }
        public LocalAudioTrack Track { get; }
        public TrackKind Kind => TrackKind.KindAudio;
        public TrackSource Source { get; }
        public bool Muted => Track.Muted;
        internal LocalTrackPublication(string sid, LocalAudioTrack track, TrackSource source) { Sid = sid; Track = track; Source = source; }
    }

    public class RemoteTrackPublication
    {
        public IRemoteTrack Track { get; internal set; }
        public TrackKind Kind { get; internal set; }
        public bool Subscribed { get; private set; }
        public void SetSubscribed(bool subscribed) { Subscribed = subscribed; }
    }

    public interface IRemoteTrack { }
    public class RemoteAudioTrack : IRemoteTrack { internal RemoteAudioTrack() { } }

    public class LocalAudioTrack
    {
        public string Name { get; }
        public bool Muted { get; private set; }
        LocalAudioTrack(string name) { Name = name; }

        public static LocalAudioTrack CreateAudioTrack(string name, MicrophoneSource source, Room room)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (room == null) throw new ArgumentNullException(nameof(room));
            return new LocalAudioTrack(name);
        }

        public void SetMute(bool muted) { Muted = muted; }
    }

    // Captures from a microphone into an AudioSource on the given GameObject (added when missing).
    public class MicrophoneSource : IDisposable
    {
        readonly AudioSource audioSource;
        readonly string device;

        public MicrophoneSource(string device, GameObject sourceObject)
        {
            if (sourceObject == null) throw new ArgumentNullException(nameof(sourceObject));
            this.device = device;
            audioSource = sourceObject.GetComponent<AudioSource>();
            if (audioSource == null) audioSource = sourceObject.AddComponent<AudioSource>();
        }

        // Capturing marks the device as recording, as the engine's Microphone reports it.
        public void Start() => Microphone.Begin(device);
        public void Stop() => Microphone.End(device);
        public void Dispose() => Microphone.End(device);
    }

    // Plays a remote audio track through an AudioSource; no remote audio arrives in the stand-in.
    public class AudioStream : IDisposable
    {
        RemoteAudioTrack track;
        AudioSource source;

        public AudioStream(RemoteAudioTrack audioTrack, AudioSource audioSource)
        {
            track = audioTrack ?? throw new ArgumentNullException(nameof(audioTrack));
            source = audioSource ?? throw new ArgumentNullException(nameof(audioSource));
        }

        public void Dispose() { track = null; source = null; }
    }
}

namespace SelvaTo.Proto
{
    public enum ConnectionState { ConnDisconnected = 0, ConnConnected = 1, ConnReconnecting = 2 }
    public enum TrackKind { KindUnknown = 0, KindAudio = 1 }
    public enum TrackSource { SourceUnknown = 0, SourceMicrophone = 2 }

    public class AudioEncoding { public ulong MaxBitrate { get; set; } }

    public class TrackPublishOptions
    {
        public TrackSource Source { get; set; }
        public AudioEncoding AudioEncoding { get; set; }
        public bool Dtx { get; set; }
        public bool Red { get; set; }
    }
}
