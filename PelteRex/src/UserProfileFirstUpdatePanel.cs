/*
 * Shows a set of preset avatars and a name field. On Set, it saves the chosen avatar, a gender
 * taken from the avatar's position and any non-blank name through userApi.UpdateUser. Each enable
 * wires the avatar buttons and fills their images from a local cache file, downloading and caching
 * any missing one. Both a successful Set and Close invoke the callback supplied through
 * SetButtonClickSetCallback and then hide the panel.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UserProfileFirstUpdatePanel : PanelBase
{
    [Space(20),] public List<UserProfilePicChoice> userProfilePicChoice = new List<UserProfilePicChoice>();


    [Space(20)] public InputField nameInputField;


    [Space(20)] public Color selectedColor;
    public Color deselectedColor;


    [Space(20)] public Button setButton;
    [Space(20)] public Button closeButton;

    /// <summary>
    /// Null until SetButtonClickSetCallback is called; both call sites use ?.Invoke, so an unset
    /// callback is skipped.
    /// </summary>
    private Action ButtonClickCallback;

    private void Start()
    {
        closeButton.onClick.AddListener(CloseButtonClick);
        setButton.onClick.AddListener(SetButtonClick);
    }

    /// <summary>
    /// Listeners are added on every enable, so after several enables one click runs
    /// AvatarButtonSelect several times with the same index, ending in the same selection. Copying
    /// i into selectionIndex makes each lambda capture its own index rather than the loop's final
    /// value. Each download is awaited before the next avatar is processed.
    /// </summary>
    private async void OnEnable()
    {
        for (int i = 0; i < userProfilePicChoice.Count; i++)
        {
            int selectionIndex = i;
            userProfilePicChoice[i].avatarSelectButton.onClick.AddListener(() => AvatarButtonSelect(selectionIndex));
            if (userProfilePicChoice[i].avatarPath != null && !string.IsNullOrEmpty(userProfilePicChoice[i].avatarPath))
            {
                // The avatar path serves both as the cache file name under persistentDataPath and
                // as the download key. A downloaded image is shown and then saved under that file
                // path.
                string filePath = Application.persistentDataPath + "\\\\" + userProfilePicChoice[i].avatarPath;
                if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(filePath))
                {
                    userProfilePicChoice[i].avatarImageSprite.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(filePath);
                }
                else
                {
                    var imageResult = await SelvoroManager.Instance.appApi.DownloadImageAsync(userProfilePicChoice[i].avatarPath);
                    if (imageResult != null)
                    {
                        userProfilePicChoice[i].avatarImageSprite.sprite = Utility.ByteToSprite(imageResult);
                        SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(filePath, imageResult);
                    }
                }
            }
        }
    }

    private void Update()
    {

    }

    #region AvatarButton
    /// <summary>
    /// Clears every choice before marking one, so at most one avatar is selected. An index outside
    /// the list throws.
    /// </summary>
    public void AvatarButtonSelect(int selectionIndex)
    {
        for (int i = 0; i < userProfilePicChoice.Count; i++)
        {
            userProfilePicChoice[i].selected = false;
            userProfilePicChoice[i].avatarSelectButtonImage.color = deselectedColor;
        }

        userProfilePicChoice[selectionIndex].selected = true;
        userProfilePicChoice[selectionIndex].avatarSelectButtonImage.color = selectedColor;
    }
    #endregion

    #region SetButton
    public async void SetButtonClick()
    {
        User tempuser = (User)SelvoroManager.Instance.userData.user.Clone();
        tempuser.Id = SelvoroManager.Instance.userData.user.Id;
        tempuser.Username = SelvoroManager.Instance.userData.user.Username;
        tempuser.Name = SelvoroManager.Instance.userData.user.Name;
        tempuser.Description = SelvoroManager.Instance.userData.user.Description;
        tempuser.BirthDate = SelvoroManager.Instance.userData.user.BirthDate;
        tempuser.Gender = SelvoroManager.Instance.userData.user.Gender;
        tempuser.Avatar = SelvoroManager.Instance.userData.user.Avatar;

        // The name is replaced only when the field holds non-whitespace text; otherwise the stored
        // name is kept.
        if (!string.IsNullOrEmpty(this.nameInputField.text) && !string.IsNullOrWhiteSpace(this.nameInputField.text))
        {
            tempuser.Name = this.nameInputField.text;
        }
        // The selected avatar's position decides gender: even indexes give 1 and odd give 2, so
        // index 3 gives 2. With nothing selected, the stored avatar and gender are kept.
        for (int i = 0; i < userProfilePicChoice.Count; i++)
        {
            if (userProfilePicChoice[i].selected)
            {
                tempuser.Avatar = userProfilePicChoice[i].avatarPath;

                if (i % 2 == 0)
                {
                    tempuser.Gender = 1;
                }
                else if (i % 2 == 1)
                {
                    tempuser.Gender = 2;
                }
            }
        }
        // On failure the panel stays open and no callback runs. The analytics events below are
        // logged on either outcome.
        if (await SelvoroManager.Instance.userApi.UpdateUser(tempuser))
        {
            SelvoroManager.Instance.userData.user.Name = tempuser.Name;
            SelvoroManager.Instance.userData.user.Avatar = tempuser.Avatar;
            SelvoroManager.Instance.userData.user.Gender = tempuser.Gender;

            ButtonClickCallback?.Invoke();
            this.gameObject.SetActive(false);
        }

        AnalyticsManager.LogEvent("UserProfileUpdateUsername:SetButtonClick");
        AnalyticsManager.LogEvent("UserProfileUpdateUsername:End");
    }
    #endregion

    #region CloseButton
    private void CloseButtonClick()
    {
        #region record analytics
        AnalyticsManager.LogEvent("UserProfilePicChoice:CloseButton");
        #endregion

        AnalyticsManager.LogEvent("UserProfilePicChoice:End");

        ButtonClickCallback?.Invoke();
        this.gameObject.SetActive(false);
    }
    #endregion

    public void SetButtonClickSetCallback(Action callback)
    {
        this.ButtonClickCallback = callback;
    }

    #region Local Class
    /// <summary>
    /// Serializable so each entry can be set in the Inspector; selected is changed only through
    /// AvatarButtonSelect.
    /// </summary>
    [Serializable]
    public class UserProfilePicChoice
    {
        public string avatarPath;
        public Image avatarImageSprite;
        public Button avatarSelectButton;
        public Image avatarSelectButtonImage;
        public bool selected = false;
    }
    #endregion
}
