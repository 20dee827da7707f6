/*
 * Builds the ad model when the component starts, and on request shows a loading popup followed by
 * the rewarded ad. ShowAd needs Start to have run first, because the model's constructor is what
 * configures the SDK.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Sets up Adivery ads and shows the rewarded ad when it is loaded.
/// </summary>
public class AdiveryManager : MonoBehaviour
{
    public string AppId = "YOUR_ADIVERY_APP_ID";
    public string BannerPlaceIndex = "YOUR_ADIVERY_BANNER_PLACEMENT_ID";
    private readonly string PLACEMENT_ID = "YOUR_ADIVERY_REWARDED_PLACEMENT_ID";
    public AdiveryModel adiveryModel;

    void Start()
    {
        adiveryModel = new AdiveryModel(AppId);
    }

    public void ShowAd()
    {
        PopupManager.Instance.ShowLoading("در حال بارگذاری ...", true, () => { PopupManager.Instance.HideLoading(); });

        // The popup is hidden and the ad shown only when the SDK reports this placement loaded;
        // otherwise the loading popup is left up.
        if (AdiveryUnity.Adivery.IsLoaded(PLACEMENT_ID))
        {
            PopupManager.Instance.HideLoading();
            AdiveryUnity.Adivery.Show(PLACEMENT_ID);
        }
    }
}
