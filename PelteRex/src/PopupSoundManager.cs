/*
 * Each public Play method hands Play two selectors, one for a clip and one for a volume, read from
 * the current config. This keeps the mute, config and clip checks in one place. Awake keeps a
 * single Instance and ensures an AudioSource exists before any sound is requested.
 */
using System;
using UnityEngine;

/// <summary>
/// Plays the popup sounds of a PopupSoundConfig at its volumes through one AudioSource; nothing plays
/// while muted or without a config or clip.
/// </summary>
public class PopupSoundManager : MonoBehaviour
{
    public static PopupSoundManager Instance { get; private set; }

    [SerializeField] private PopupSoundConfig config;
    [SerializeField] private AudioSource audioSource;

    public bool IsMuted { get; set; }

    private void Awake()
    {
        // A second manager destroys its whole GameObject and returns before it touches Instance or
        // looks for an AudioSource.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Falls back to an AudioSource on the same object, and adds one if there is none, so the
        // kept instance always has a source after Awake.
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();
    }

    private void OnDestroy()
    {
        // The check stops a destroyed duplicate from clearing the live instance.
        if (Instance == this)
            Instance = null;
    }

    public void SetConfig(PopupSoundConfig soundConfig)
    {
        // Passing null silences every sound until a config is set again.
        config = soundConfig;
    }

    private void Play(Func<PopupSoundConfig, AudioClip> clip, Func<PopupSoundConfig, float> volume)
    {
        // Muting only blocks new sounds; a one-shot that has already started keeps playing.
        if (IsMuted || config == null || clip(config) == null)
            return;
        // PlayOneShot lets several sounds overlap on the single source instead of cutting each
        // other off.
        audioSource.PlayOneShot(clip(config), volume(config));
    }

    public void PlayDialogShow() => Play(c => c.DialogShowSound, c => c.DialogVolume);
    public void PlayDialogHide() => Play(c => c.DialogHideSound, c => c.DialogVolume);
    public void PlayDialogConfirm() => Play(c => c.DialogConfirmSound, c => c.DialogVolume);
    public void PlayDialogCancel() => Play(c => c.DialogCancelSound, c => c.DialogVolume);
    public void PlayToastSound(ToastType type) => Play(c => c.GetToastSound(type), c => c.ToastVolume);
    public void PlayNotificationShow() => Play(c => c.NotificationShowSound, c => c.NotificationVolume);
    public void PlayNotificationHide() => Play(c => c.NotificationHideSound, c => c.NotificationVolume);
    public void PlayNotificationClick() => Play(c => c.NotificationClickSound, c => c.NotificationVolume);
    /// <summary>
    /// Loading sounds use MasterVolume and the background click shares ButtonVolume; neither has a
    /// volume of its own.
    /// </summary>
    public void PlayLoadingShow() => Play(c => c.LoadingShowSound, c => c.MasterVolume);
    public void PlayLoadingHide() => Play(c => c.LoadingHideSound, c => c.MasterVolume);
    public void PlayBannerShow() => Play(c => c.BannerShowSound, c => c.BannerVolume);
    public void PlayBannerHide() => Play(c => c.BannerHideSound, c => c.BannerVolume);
    public void PlayBannerClick() => Play(c => c.BannerClickSound, c => c.BannerVolume);
    public void PlayButtonClick() => Play(c => c.ButtonClickSound, c => c.ButtonVolume);
    public void PlayBackgroundClick() => Play(c => c.BackgroundClickSound, c => c.ButtonVolume);
}
