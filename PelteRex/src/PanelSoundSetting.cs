using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the sound and music toggles from the user's saved settings, refreshed from the server each
/// time the panel opens.
/// </summary>
public class PanelSoundSetting : PanelBase
{
    [Header("----------------------------->  Panel SoundSetting Application")]
    [SerializeField]
    Toggle toggleSoundSFX;
    [SerializeField]
    Toggle toggleSound;

    public Button BtnSaveSetting;
    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);

        typePanel = PanelType.Panel_SoundSetting;
    }

    void Start()
    {
        BtnSaveSetting.onClick.AddListener(SaveDate);
    }

    private async void OnEnable()
    {

        // This reads userData.user.Id before the null check below, so a missing user throws here
        // first.
        User userData = await SelvoroManager.Instance.userApi.GetUserById(SelvoroManager.Instance.userData.user.Id);
        if (userData != null)
        {
            SelvoroManager.Instance.userData.user = userData;
        }

        if (SelvoroManager.instance != null && SelvoroManager.Instance.userData.user != null)
        {
            // Music and SoundEffect are nullable bools: a saved value is shown as it is, and an
            // unset one shows on.
            if (SelvoroManager.Instance.userData.user.Music == true)
            {
                toggleSound.isOn = SelvoroManager.Instance.userData.user.Music.Value;
            }
            else
            {
                toggleSound.isOn = SelvoroManager.Instance.userData.user.Music == null;
            }
            if (SelvoroManager.Instance.userData.user.SoundEffect == true)
            {
                toggleSoundSFX.isOn = SelvoroManager.Instance.userData.user.SoundEffect.Value;
            }
            else
            {
                toggleSoundSFX.isOn = SelvoroManager.Instance.userData.user.SoundEffect == null;
            }

        }

    }

    /// <summary>
    /// Keeps the toggles' state in the user's settings, applies the music volume at once and sends
    /// the settings to the server, as the main menu's sound buttons do.
    /// </summary>
    public void SaveDate()
    {
        User user = SelvoroManager.Instance.userData.user;
        user.Music = toggleSound.isOn;
        user.SoundEffect = toggleSoundSFX.isOn;
        SoundManager.Instance.SetMusicVolume(toggleSound.isOn ? 1f : 0f);
        SelvoroManager.Instance.userApi.UpdateSetting(user);
    }
}
