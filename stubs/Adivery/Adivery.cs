// Stand-in for the Adivery ads SDK (AdiveryUnity): no ad network. A prepared placement loads on the next
// frame and reports it to the listeners; Show of a loaded rewarded ad closes it next frame with a reward;
// Show of an unloaded placement reports an error.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdiveryUnity
{
    public class AdiveryReward { public bool IsRewarded { get; set; } }
    public class AdiveryError { public string PlacementId { get; set; } public string Reason { get; set; } }

    public class AdiveryListener
    {
        public event EventHandler<AdiveryError> OnError;
        public event EventHandler<string> OnRewardedAdLoaded;
        public event EventHandler<AdiveryReward> OnRewardedAdClosed;

        internal void RaiseError(AdiveryError e) => OnError?.Invoke(null, e);
        internal void RaiseLoaded(string placementId) => OnRewardedAdLoaded?.Invoke(null, placementId);
        internal void RaiseClosed(AdiveryReward r) => OnRewardedAdClosed?.Invoke(null, r);
    }

    public static class Adivery
    {
        static readonly List<AdiveryListener> listeners = new List<AdiveryListener>();
        static readonly HashSet<string> prepared = new HashSet<string>();
        static readonly HashSet<string> loaded = new HashSet<string>();
        public static string AppId { get; private set; }

        public static void Configure(string appId) { AppId = appId; }

        /// <summary>The host's part: a new launch of the program starts with the SDK unconfigured, no listeners, no ads.</summary>
        public static void Reset() { AppId = null; listeners.Clear(); prepared.Clear(); loaded.Clear(); }

        public static void PrepareRewardedAd(string placementId)
        {
            EngineHost.Post(() =>
            {
                if (AppId == null) { Error(placementId, "Adivery is not configured"); return; }
                prepared.Add(placementId);
                loaded.Add(placementId);
                foreach (AdiveryListener l in listeners.ToArray()) l.RaiseLoaded(placementId);
            });
        }

        public static void AddListener(AdiveryListener listener) { if (listener != null) listeners.Add(listener); }

        public static bool IsLoaded(string placementId) => loaded.Contains(placementId);

        public static void Show(string placementId)
        {
            if (!loaded.Remove(placementId)) { EngineHost.Post(() => Error(placementId, "Ad is not loaded")); return; }
            EngineHost.Post(() =>
            {
                var reward = new AdiveryReward { IsRewarded = true };
                foreach (AdiveryListener l in listeners.ToArray()) l.RaiseClosed(reward);
                // A prepared placement is filled again after it was shown.
                if (prepared.Contains(placementId)) PrepareRewardedAd(placementId);
            });
        }

        static void Error(string placementId, string reason)
        {
            Debug.LogWarning("[Adivery] " + placementId + ": " + reason);
            var error = new AdiveryError { PlacementId = placementId, Reason = reason };
            foreach (AdiveryListener l in listeners.ToArray()) l.RaiseError(error);
        }
    }

    public class BannerAd
    {
        public string PlacementId { get; }
        public bool IsLoaded { get; private set; }
        public bool IsShowing { get; private set; }
        public event EventHandler OnAdLoaded;

        public BannerAd(string placementId, int size, int position) { PlacementId = placementId; }

        public void LoadAd() => EngineHost.Post(() => { IsLoaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        public void Show() { IsShowing = IsLoaded; }
    }

    public class NativeAd { }
}
