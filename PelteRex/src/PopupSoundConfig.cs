/*
 * Asset holding the clips and volume levels used by the popup system, grouped by dialog, toast,
 * notification, loading, banner and general sounds. Each category volume getter returns that
 * category's slider multiplied by masterVolume, so lowering the master scales them all together.
 * Unassigned clips come back as null; only toast sounds have a fallback, through GetToastSound.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PopupSoundConfig", menuName = "Popup System/Sound Config")]
public class PopupSoundConfig : ScriptableObject
{
    [Header("Dialog Sounds")]
    [SerializeField] private AudioClip dialogShowSound;
    [SerializeField] private AudioClip dialogHideSound;
    [SerializeField] private AudioClip dialogConfirmSound;
    [SerializeField] private AudioClip dialogCancelSound;
    
    [Header("Toast Sounds")]
    [SerializeField] private AudioClip toastDefaultSound;
    [SerializeField] private AudioClip toastSuccessSound;
    [SerializeField] private AudioClip toastErrorSound;
    [SerializeField] private AudioClip toastWarningSound;
    [SerializeField] private AudioClip toastInfoSound;
    
    [Header("Notification Sounds")]
    [SerializeField] private AudioClip notificationShowSound;
    [SerializeField] private AudioClip notificationHideSound;
    [SerializeField] private AudioClip notificationClickSound;
    
    [Header("Loading Sounds")]
    [SerializeField] private AudioClip loadingShowSound;
    [SerializeField] private AudioClip loadingHideSound;
    
    [Header("Banner Sounds")]
    [SerializeField] private AudioClip bannerShowSound;
    [SerializeField] private AudioClip bannerHideSound;
    [SerializeField] private AudioClip bannerClickSound;
    
    [Header("General Sounds")]
    [SerializeField] private AudioClip buttonClickSound;
    [SerializeField] private AudioClip backgroundClickSound;
    
    [Header("Volume Settings")]
    [Range(0f, 1f)] [SerializeField] private float masterVolume = 1f;
    [Range(0f, 1f)] [SerializeField] private float dialogVolume = 1f;
    [Range(0f, 1f)] [SerializeField] private float toastVolume = 0.8f;
    [Range(0f, 1f)] [SerializeField] private float notificationVolume = 0.9f;
    [Range(0f, 1f)] [SerializeField] private float buttonVolume = 0.7f;
    [Range(0f, 1f)] [SerializeField] private float bannerVolume = 0.9f;
    
    public AudioClip DialogShowSound => dialogShowSound;
    public AudioClip DialogHideSound => dialogHideSound;
    public AudioClip DialogConfirmSound => dialogConfirmSound;
    public AudioClip DialogCancelSound => dialogCancelSound;
    /// <summary>
    /// Example: dialogVolume 1 with masterVolume 0.5 gives 0.5; toastVolume 0.8 with the same
    /// master gives 0.4.
    /// </summary>
    public float DialogVolume => dialogVolume * masterVolume;
    
    public float ToastVolume => toastVolume * masterVolume;
    
    /// <summary>
    /// Success, Error, Warning and Info use their own clip when assigned and toastDefaultSound
    /// otherwise; any other type gets the default, which may itself be null.
    /// </summary>
    public AudioClip GetToastSound(ToastType type)
    {
        return type switch
        {
            ToastType.Success => toastSuccessSound != null ? toastSuccessSound : toastDefaultSound,
            ToastType.Error => toastErrorSound != null ? toastErrorSound : toastDefaultSound,
            ToastType.Warning => toastWarningSound != null ? toastWarningSound : toastDefaultSound,
            ToastType.Info => toastInfoSound != null ? toastInfoSound : toastDefaultSound,
            _ => toastDefaultSound
        };
    }
    
    public AudioClip NotificationShowSound => notificationShowSound;
    public AudioClip NotificationHideSound => notificationHideSound;
    public AudioClip NotificationClickSound => notificationClickSound;
    public float NotificationVolume => notificationVolume * masterVolume;
    
    /// <summary>
    /// Loading clips have no category volume in this asset.
    /// </summary>
    public AudioClip LoadingShowSound => loadingShowSound;
    public AudioClip LoadingHideSound => loadingHideSound;
    
    public AudioClip BannerShowSound => bannerShowSound;
    public AudioClip BannerHideSound => bannerHideSound;
    public AudioClip BannerClickSound => bannerClickSound;
    public float BannerVolume => bannerVolume * masterVolume;
    
    public AudioClip ButtonClickSound => buttonClickSound;
    public AudioClip BackgroundClickSound => backgroundClickSound;
    public float ButtonVolume => buttonVolume * masterVolume;
    
    /// <summary>
    /// The raw master level, unlike the category getters, which are already multiplied by it.
    /// </summary>
    public float MasterVolume => masterVolume;
}
