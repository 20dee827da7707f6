/*
 * Logs in as a guest by giving a new User this device's id and verifying it as a guid-type OTP. It
 * then fetches the profile and routes the player onward. Users registered within the last hour, or
 * with no profile returned, go through avatar choice and then username choice, each panel
 * receiving a callback to the next step; the rest go straight to first loading.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class PanelGuest : PanelBase
{
    [Header("------------->  Panel PanelGuest Setting")]
    [SerializeField] private Text txtIdentifier;

    private User guestUser;

    public Button guestLoginButton;
    public Button backButton;

    protected override bool AllowHardwareBack => true;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    void Start()
    {
        
        guestLoginButton.onClick.AddListener(GuestLoginButtonClick);
        backButton.onClick.AddListener(BackButtonClick);
    }

    public async void GuestLoginButtonClick()
    {
        // Replaces any current user, so only the device id is sent for verification.
        SelvoroManager.Instance.userData.user = new User();
        SelvoroManager.Instance.userData.user.DeviceGuid = DeviceIdentity.GetOrCreate();
        var result = await SelvoroManager.Instance.tokenApi.VerifyOtp(GetOtpType.guid,
            SelvoroManager.Instance.userData.user);
        if (result)
        {
            ActionAfterVerify();
        }
        else
        {
            SelvoroLog.Warning( "VerifyOtp Faild" );
        }
    }


    /// <summary>
    /// Declared async void, so the button callback can't await it.
    /// </summary>
    public async void ActionAfterVerify()
    {
        var result = await SelvoroManager.Instance.userApi.GetMeAsync();
        if (SelvoroManager.Instance.userData.user == null)
        {
            SelvoroManager.Instance.userData.user = new User();
        }

        // Fills the id from the token when the user has none yet.
        if (SelvoroManager.Instance.userData.user.Id == 0 && SelvoroManager.Instance.userData.token != null)
        {
            SelvoroManager.Instance.userData.user.Id = SelvoroManager.Instance.userData.token.UserId;
        }

        if ( result != null )
        {
            SelvoroManager.Instance.userData.user = result;
            // Example: a registration 30 minutes ago gives 0.5 hours, so the player goes to avatar
            // setup; one 2 hours ago goes straight to loading.
            TimeSpan differenceUtNow = DateTime.UtcNow - SelvoroManager.Instance.userData.user.RegisterDateTime;
            if (differenceUtNow.TotalHours > 1)
            {
                AfterSetUsername().Forget();
            }
            else
            {
                SelvoroManager.Instance.userData.user.Id = SelvoroManager.Instance.userData.token.UserId;
                SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelUserProfilePicChoice203);
                var item = SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelUserProfilePicChoice203].gameObject
                    .GetComponent<UserProfilePicChoicePanel>();
                // When the avatar is picked, AfterSetProfilePic opens the username step, and that
                // step's callback ends in AfterSetUsername.
                item.avatarButtonSelectClickCallback = AfterSetProfilePic;
            }
        }
        else
        {
            SelvoroManager.Instance.userData.user.Id = SelvoroManager.Instance.userData.token.UserId;
            SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelUserProfilePicChoice203);
            var item = SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelUserProfilePicChoice203].gameObject
                .GetComponent<UserProfilePicChoicePanel>();
            item.avatarButtonSelectClickCallback = AfterSetProfilePic;
        }
    }

    public async UniTaskVoid AfterSetProfilePic()
    {
        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelProfileUpdateUsername204);
        var item = SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelProfileUpdateUsername204].gameObject
            .GetComponent<UserProfileUpdateUsernamePanel>();
        item.setButtonClickCallback = AfterSetUsername;
        await UniTask.Yield();
    }

    public async UniTaskVoid AfterSetUsername()
    {
        uiManager.ShowPanel(PanelType.PanelFirstLoading10);
        await UniTask.Yield();
    }
}
