/*
 * Configures the Adivery SDK with an app id and prepares a rewarded ad as soon as it is
 * constructed. It then routes SDK events to handlers here: closing a rewarded ad sends a
 * zero-revenue record to the attribution tracker, and errors are logged with their placement and
 * reason. A banner can also be requested, and it is shown as soon as its load event fires.
 */
using System;
using AdiveryUnity;
using UnityEngine;


/// <summary>
/// Configures Adivery and handles rewarded and banner ad events.
/// </summary>
public class AdiveryModel
{
    private const string PLACEMENT_ID = "YOUR_ADIVERY_REWARDED_PLACEMENT_ID";

    public AdiveryListener listener;

    private string AppId { get; set; }

    private NativeAd native { get; set; }

    private BannerAd bannerAd { get; set; }

    public bool IsAdLoaded { get; private set; } = false;

    public AdiveryModel(string APP_ID)
    {
        AppId = APP_ID;
        Adivery.Configure(APP_ID);
        RewardedAd(PLACEMENT_ID);
    }


    public void RewardedAd(string placeId)
    {
        Adivery.PrepareRewardedAd(PLACEMENT_ID);
        // Each call creates a new listener and adds it to the SDK, and the field keeps only the
        // most recent one.
        listener = new AdiveryListener();
        listener.OnError += OnError;
        listener.OnRewardedAdLoaded += OnRewardedLoaded;
        listener.OnRewardedAdClosed += OnRewardedClosed;
        Adivery.AddListener(listener);
    }

    public void OnRewardedClosed(object caller, AdiveryReward reward)
    {
        // The SDK reports no amount for a rewarded impression; the hub still counts it.
        _ = PelteRex.Domain.Attribution.SelvoroTracker.TrackAdRevenue(new PelteRex.Domain.Attribution.AdRevenueEvent
        {
            revenue = 0m, currency = "USD", adNetwork = "Adivery", adFormat = "rewarded", placement = PLACEMENT_ID
        });
    }

    public void OnRewardedLoaded(object caller, string placementId)
    {
    }

    public void BannerAdReward(string BANNER_ID)
    {
        // The banner is created at zero offsets and kept in the field so that OnBannerAdLoaded can
        // show this same instance.
        bannerAd = new BannerAd(BANNER_ID, 0, 0);
        bannerAd.OnAdLoaded += OnBannerAdLoaded;
        bannerAd.LoadAd();
    }

    public void OnBannerAdLoaded(object caller, EventArgs args)
    {
        bannerAd.Show();
    }

    public void OnError(object caller, AdiveryError error)
    {
        SelvoroLog.Log("placement: " + error.PlacementId + " error: " + error.Reason);
    }
}
