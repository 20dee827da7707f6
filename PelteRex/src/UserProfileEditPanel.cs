/*
 * Loads the signed-in user's profile from SelvoroManager's user data into the form each time the
 * panel is enabled. When Save is pressed, it writes the edited name, bio, birth date and gender
 * back through userApi.UpdateUser. Start wires the buttons and EventTriggers once; OnEnable then
 * calls SetData. SetData is also handed to the avatar, phone and email sub-panels as their
 * callback, so the form refreshes after they finish. Save works on a clone of the user and copies
 * fields onto the shared user object only after the server accepts the update. It then reloads the
 * form, shows a notification, sends a summary message and returns to the profile panel.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WebSocketSharp;

public class UserProfileEditPanel : PanelBase
{
    [Space(20)]
    public Button backButton;
    [Space(20)]
    public Button editProfileImageButton;
    public ProfileImage profileImage;

    [Space(20)]
    public Button usernameButton;
    public Text usernameText;

    public InputField nameInputField;
    public EventTrigger nameEventTrigger;

    [Space(10)]
    public InputField bioInputField;
    public EventTrigger bioEventTrigger;

    [Space(20)]
    public Button editProfilePhoneNumberButton;
    public Text editProfileNumberPlaceholder;
    public Text editProfileNumberText;

    [Space(20)]
    public Button editProfileEmailButton;
    public Text editProfileEmailPlaceholder;
    public Text editProfileEmailText;

    [Space(20)]
    public PersianDatePicker persianDatePicker;

    [Space(10)]
    public Toggle genderManToggle;
    public Toggle genderWomanToggle;
    public EventTrigger genderManToggleTrigger;
    public EventTrigger genderWoManToggleTrigger;

    [Space(30)]
    public Button editProfileSaveButton;
    public Button editProfileCancelButton;

    [Space(30)]
    public User currentUser;

    public Scrollbar scroll;
    private void Start()
    {
        backButton.onClick.AddListener(BackButtonClick);
        editProfileImageButton.onClick.AddListener(EditProfileImageButtonClick);
        usernameButton.onClick.AddListener(UsernameButtonClick);


        // The name and bio length caps run from EventTrigger entries, each calling its trimming
        // method through a lambda that ignores the event data.
        EventTrigger.Entry nameEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.InputField
        };
        nameEntry.callback.AddListener((data) => { NameInputFieldChanged(); });
        nameEventTrigger.triggers.Add(nameEntry);


        EventTrigger.Entry bioEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.InputField
        };
        bioEntry.callback.AddListener((data) => { BioInputFieldChanged(); });
        bioEventTrigger.triggers.Add(bioEntry);


        editProfilePhoneNumberButton.onClick.AddListener(EditProfilePhoneNumberButtonClick);
        editProfileEmailButton.onClick.AddListener(EditProfileEmailButtonClick);

        // Gender clicks go through PointerClick triggers that only adjust the two toggles locally;
        // the chosen gender reaches the server only when Save is pressed.
        EventTrigger.Entry genderManEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerClick
        };
        genderManEntry.callback.AddListener((data) => { SetGenderManAsync(); });
        genderManToggleTrigger.triggers.Add(genderManEntry);


        EventTrigger.Entry genderWomanEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerClick
        };
        genderWomanEntry.callback.AddListener((data) => { SetGenderWoManAsync(); });
        genderWoManToggleTrigger.triggers.Add(genderWomanEntry);

        editProfileSaveButton.onClick.AddListener(editProfileSaveButtonClick);
        // Cancel reuses the back handler, so unsaved edits are dropped and the next OnEnable
        // reloads the stored values.
        editProfileCancelButton.onClick.AddListener(BackButtonClick);
    }

    private void OnEnable()
    {
        AnalyticsManager.LogEvent("UserProfileEditPanel:Start");

        // Reloads name, bio, contact fields, birth date and gender from SelvoroManager's user,
        // discarding anything typed before the panel was last hidden.
        SetData().Forget();
        // Resetting the scrollbar on every enable makes the form open at the same scroll position
        // each time rather than where it was left.
        scroll.value = 1;
    }

    private void Update()
    {

    }

    /// <summary>
    /// All work runs synchronously before the single Yield at the end. The method group is assigned
    /// as the refresh callback of the avatar, phone and email sub-panels, and callers fire it with
    /// Forget.
    /// </summary>
    async UniTaskVoid SetData()
    {
        currentUser = SelvoroManager.Instance.userData.user;
        profileImage.SetImageByUser(currentUser);

        usernameText.text = currentUser.Username;
        // A null name or bio leaves the input field's current text in place rather than clearing
        // it, so text from an earlier visit can remain after a reload.
        if (currentUser.Name != null)
        {
            nameInputField.text = currentUser.Name; //Name
        }
        if (currentUser.Description != null)
        {
            bioInputField.text = currentUser.Description; //Description
        }
        // The placeholder is shown only when the stored value is null or empty; otherwise the
        // value is displayed and the placeholder hidden.
        if (!currentUser.PhoneNumber.IsNullOrEmpty())
        {
            editProfileNumberText.text = currentUser.PhoneNumber; //PhoneNumber
            editProfileNumberPlaceholder.enabled = false;
        }
        else
        {
            editProfileNumberText.text = "";
            editProfileNumberPlaceholder.enabled = true;
        }

        if (!currentUser.Email.IsNullOrEmpty())
        {
            editProfileEmailText.text = currentUser.Email; //Email
            editProfileEmailPlaceholder.enabled = false;
        }
        else
        {
            editProfileEmailText.text = "";
            editProfileEmailPlaceholder.enabled = true;
        }

        // A null birth date leaves the picker on whatever date it already held.
        if (currentUser.BirthDate != null)
        {
            persianDatePicker.SetDate((DateTime)currentUser.BirthDate); //Birthdate
        }

        // Gender 1 turns the man toggle on and 2 the woman toggle on; any other value, or null,
        // turns both off. The toggle that is on is made non-interactable, so the choice changes
        // only by clicking the other toggle.
        if (currentUser.Gender != null)
        {
            if ((int?)currentUser.Gender == 1) //Gender
            {
                genderManToggle.isOn = true;
                genderManToggle.interactable = false;
                genderWomanToggle.isOn = false;
                genderWomanToggle.interactable = true;
            }
            else if ((int?)currentUser.Gender == 2) //Gender
            {
                genderManToggle.isOn = false;
                genderManToggle.interactable = true;
                genderWomanToggle.isOn = true;
                genderWomanToggle.interactable = false;
            }
            else //Gender
            {
                genderManToggle.isOn = false;
                genderManToggle.interactable = true;
                genderWomanToggle.isOn = false;
                genderWomanToggle.interactable = true;
            }
        }
        else
        {
            genderManToggle.isOn = false;
            genderManToggle.interactable = true;
            genderWomanToggle.isOn = false;
            genderWomanToggle.interactable = true;
        }

        await UniTask.Yield();
    }

    #region Back
    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Logs the end event and switches to the profile panel; the back button, the cancel button and
    /// a successful save all leave through here.
    /// </summary>
    public override void BackButtonClick()
    {
        AnalyticsManager.LogEvent("UserProfileEditPanel:End");

        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelUserProfile200);
    }
    #endregion

    #region UserImageButton
    /// <summary>
    /// Opens the picture-choice panel over this one, then looks it up by its PanelType key in
    /// PanelDictionary. That key must already be present there, and the panel's GameObject must
    /// carry UserProfilePicChoicePanel.
    /// </summary>
    private void EditProfileImageButtonClick()
    {
        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelUserProfilePicChoice203);

        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelUserProfilePicChoice203]
            .gameObject.GetComponent<UserProfilePicChoicePanel>().avatarButtonSelectClickCallback = SetData;
    }

    #endregion

    #region UsernameButton
    /// <summary>
    /// Copies the username shown by SetData, not a fresh value from the user object.
    /// </summary>
    private void UsernameButtonClick()
    {
        PopupManager.Instance.ShowToast("شناسه کاربری کپی شد");
        UniClipboard.SetText(usernameText.text);
    }
    #endregion

    #region NameInputField
    /// <summary>
    /// Keeps only the first 200 characters; for example, pasting 205 characters leaves characters
    /// 0–199.
    /// </summary>
    private void NameInputFieldChanged()
    {
        if (nameInputField.text.Length > 200)
            this.nameInputField.text = this.nameInputField.text[..200];
    }
    #endregion

    #region BioInputField
    /// <summary>
    /// Caps the bio at 500 characters while typing; Save applies the same cap again before sending.
    /// </summary>
    private void BioInputFieldChanged()
    {
        if (bioInputField.text.Length > 500)
            this.bioInputField.text = this.bioInputField.text[..500];
    }
    #endregion

    #region EditProfilePhoneNumberButton
    /// <summary>
    /// Same pattern as the avatar button: after the sub-panel's OTP verification, it calls SetData
    /// so the new phone number shows here.
    /// </summary>
    private void EditProfilePhoneNumberButtonClick()
    {
        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelProfileUpdatePhoneNumber205);

        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelProfileUpdatePhoneNumber205]
            .gameObject.GetComponent<UserProfileUpdatePhoneNumberPanel>().VerifyOtpButtonCallBack = SetData;
    }
    #endregion

    #region EditProfileEmailButton
    /// <summary>
    /// Same as the phone flow, but for the email sub-panel.
    /// </summary>
    private void EditProfileEmailButtonClick()
    {
        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelProfileUpdateEmail206);

        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelProfileUpdateEmail206]
            .gameObject.GetComponent<UserProfileUpdateEmailPanel>().VerifyOtpButtonCallBack = SetData;
    }
    #endregion

    #region Toggles
    /// <summary>
    /// Saves gender 1 immediately when the stored gender is 2, 0 or null and the man toggle is on.
    /// The request goes through a clone, and the shared user's gender changes only if the server
    /// accepts it. SetData then runs either way, which resets the toggles to the stored gender
    /// after a failure.
    /// </summary>
    private async void GenderManToggleChanged(bool enabled)
    {
        if ((int?)currentUser.Gender == 2 || (int?)currentUser.Gender == 0 || currentUser.Gender == null)
        {
            if (genderManToggle.isOn)
            {
                User tempuser = (User)SelvoroManager.Instance.userData.user.Clone();
                tempuser.Gender = 1;
                if (await SelvoroManager.Instance.userApi.UpdateUser(tempuser))
                {
                    SelvoroManager.Instance.userData.user.Gender = tempuser.Gender;
                    SelvoroLog.Info("BirthdateDayInputFieldChanged");
                }
                SetData().Forget();
            }
        }
    }

    /// <summary>
    /// Mirror of the man handler for gender 2, run when the stored gender is 1, 0 or null.
    /// </summary>
    private async void GenderWomanToggleChanged(bool enabled)
    {
        if ((int?)currentUser.Gender == 1 || (int?)currentUser.Gender == 0 || currentUser.Gender == null)
        {
            if (genderWomanToggle.isOn)
            {
                User tempuser = (User)SelvoroManager.Instance.userData.user.Clone();
                tempuser.Gender = 2;
                if (await SelvoroManager.Instance.userApi.UpdateUser(tempuser))
                {
                    SelvoroManager.Instance.userData.user.Gender = tempuser.Gender;
                    SelvoroLog.Info(nameof(GenderWomanToggleChanged));
                }
                SetData().Forget();
            }

        }
    }

    /// <summary>
    /// Reads the man toggle's isOn when clicked. If it is on, the man toggle is locked and the
    /// woman toggle is cleared and unlocked. Otherwise the man toggle is switched off and unlocked,
    /// while the woman toggle is made non-interactable with its isOn unchanged.
    /// </summary>
    public void SetGenderManAsync()
    {
        if (this.genderManToggle.isOn)
        {
            this.genderManToggle.interactable = false;
            this.genderWomanToggle.isOn = false;
            this.genderWomanToggle.interactable = true;
        }
        else
        {
            this.genderWomanToggle.interactable = false;
            this.genderManToggle.isOn = false;
            this.genderManToggle.interactable = true;
        }
    }

    /// <summary>
    /// Mirror of SetGenderManAsync with the roles of the two toggles swapped.
    /// </summary>
    public void SetGenderWoManAsync()
    {
        if (this.genderWomanToggle.isOn)
        {
            this.genderWomanToggle.interactable = false;
            this.genderManToggle.isOn = false;
            this.genderManToggle.interactable = true;
        }
        else
        {
            this.genderManToggle.interactable = false;
            this.genderWomanToggle.isOn = false;
            this.genderWomanToggle.interactable = true;
        }
    }
    #endregion

    #region EditProfileSaveButton
    /// <summary>
    /// Builds the update on a clone so a rejected request leaves SelvoroManager's user unchanged;
    /// on success only birth date, gender, bio and name are copied back. Gender starts from the
    /// stored value and is overridden only when a toggle is on. For example, stored 2 with both
    /// toggles off sends 2. The loading popup is hidden on both outcomes.
    /// </summary>
    public async void editProfileSaveButtonClick()
    {
        User tempuser = (User)SelvoroManager.Instance.userData.user.Clone();

        tempuser.Name = this.nameInputField.text;

        if (this.bioInputField.text.Length > 500)
            this.bioInputField.text = this.bioInputField.text[..500];
        tempuser.Description = this.bioInputField.text;

        tempuser.BirthDate = persianDatePicker.GetSelectedDateAsGregorian();
        tempuser.Gender = SelvoroManager.Instance.userData.user.Gender;
        if (this.genderManToggle.isOn)
        {
            tempuser.Gender = 1;
        }
        else if (this.genderWomanToggle.isOn)
        {
            tempuser.Gender = 2;
        }
        tempuser.Avatar = SelvoroManager.Instance.userData.user.Avatar;


        PopupManager.Instance.ShowLoading();
        if (await SelvoroManager.Instance.userApi.UpdateUser(tempuser))
        {
            SelvoroManager.Instance.userData.user.BirthDate = tempuser.BirthDate;
            SelvoroManager.Instance.userData.user.Gender = tempuser.Gender;
            SelvoroManager.Instance.userData.user.Description = tempuser.Description;
            SelvoroManager.Instance.userData.user.Name = tempuser.Name;
            SelvoroLog.Info("Data is Saved");
            // The form is reloaded from the updated user before the panel is switched away.
            SetData().Forget();
            
            //Notify
            NotificationRequest request = new NotificationRequest("", "اطلاعات شما با موفقیت ذخیره شد", 3f, NotificationRequest.NotificationType.Attention);
            PopupManager.Instance.ShowNotification(request);

            //Analytics:
            SendToGoftino();

            //Back
            BackButtonClick();
        }
        else
        {
            NotificationRequest request = new NotificationRequest("", "خطلا در ذخیره اطلاعات", 3f, NotificationRequest.NotificationType.Attention);
            PopupManager.Instance.ShowNotification(request);
        }
        PopupManager.Instance.HideLoading();
    }

    /// <summary>
    /// Builds a multi-line summary of the shared user's fields plus the bundle version, each value
    /// wrapped in brackets. It is called after the save copies values back, so it carries the saved
    /// data. The message is sent as a coroutine on this component, and its result callback only
    /// logs the report.
    /// </summary>
    public void SendToGoftino()
    {
        string message =
        "[Selvoro]\n" +
        $"User.Id:[{SelvoroManager.Instance.userData.user.Id}]\n" +
        "User.UserName:[" + SelvoroManager.Instance.userData.user.Username + "]\n" +
        "User.PhoneNumber:[" + SelvoroManager.Instance.userData.user.PhoneNumber + "]\n" +
        "User.Email:[" + SelvoroManager.Instance.userData.user.Email + "]\n" +
        "User.Name:[" + SelvoroManager.Instance.userData.user.Name + "]\n" +
        "User.Description:[" + SelvoroManager.Instance.userData.user.Description + "]\n" +
        $"User.BirthDate:[{SelvoroManager.Instance.userData.user.BirthDate}]\n" +
        $"User.Gender:[{SelvoroManager.Instance.userData.user.Gender}]\n" +
        "User.Avatar:[" + SelvoroManager.Instance.userData.user.Avatar + "]\n" +
        $"BundleVersionCode:[{Utility.GetBundleVersion()}]";
        StartCoroutine(GoftinoNetwork.Instance.SendMessage(message, (isSuccess, report, getMessageResponse) =>
        {
            SelvoroLog.LogColor(report, Color.blueViolet);
        }));
    }

    #endregion

    #region Date Time
    /// <summary>
    /// Uses PersianCalendar to split a Gregorian DateTime into a three-item list in the order year,
    /// month, day, and logs the same values joined by slashes.
    /// </summary>
    public List<int> ConvertDateTimeTo_Shamsi(DateTime miladiDate)
    {
        PersianCalendar pc = new PersianCalendar();
        int year = pc.GetYear(miladiDate);
        int month = pc.GetMonth(miladiDate);
        int day = pc.GetDayOfMonth(miladiDate);
        SelvoroLog.Log(year.ToString() + "/" + month.ToString() + "/" + day.ToString());

        List<int> temp = new List<int>();
        temp.Add(year);
        temp.Add(month);
        temp.Add(day);

        return temp;
    }
    /// <summary>
    /// Treats the arguments as a Persian calendar date and returns the matching DateTime at
    /// midnight. PersianCalendar.ToDateTime throws ArgumentOutOfRangeException for a month or day
    /// outside that calendar's range.
    /// </summary>
    public DateTime ConvertToMiladi(int year, int month, int day)
    {

        PersianCalendar pc = new PersianCalendar();
        DateTime convertedDate = pc.ToDateTime(year, month, day, 0, 0, 0, 0);
        SelvoroLog.Log("Miladi : " + year.ToString() + "/" + month.ToString() + "/" + day.ToString());

        return convertedDate;
    }

    public void SetDateTimesBlock(bool year, bool month, bool day)
    {
    }
    #endregion
}
