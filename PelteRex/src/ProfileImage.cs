using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A user's avatar, read from the file cache or downloaded from the asset host and cached; a null
/// user or one without an avatar shows the default picture.
/// </summary>
public class ProfileImage : MonoBehaviour
{
    public Button profileImageButton;
    [SerializeField]
    Image avatarImage;
    [SerializeField]
    Sprite defaultAvatar;

    string avatar;
    User user;

    /// <summary>
    /// A tap on another player's avatar opens that player's mini profile.
    /// </summary>
    void Awake()
    {
        if (profileImageButton != null)
            profileImageButton.onClick.AddListener(() => ShowMiniProfile().Forget());
    }

    async UniTaskVoid ShowMiniProfile()
    {
        SelvoroManager selvoro = SelvoroManager.Instance;
        if (user == null || user.Id == 0 || user.Id == selvoro.userData.user?.Id || !selvoro.uiManager.ShowPanelOnThisPanel(PanelType.MiniProfile))
            return;
        // The panel starts (finds its FriendController, adds its listeners) on the frame after it is first shown,
        // before that frame's updates: its data is set from the frame after.
        await UniTask.Yield();
        await UniTask.Yield();
        MiniUserProfilePanel.Instance.ShowPanel();
        await MiniUserProfilePanel.Instance.SetData(user);
    }

    public async void SetImageByUser(User user)
    {
        this.user = user;
        avatar = user?.Avatar;
        avatarImage.sprite = defaultAvatar;
        if (string.IsNullOrEmpty(avatar))
            return;

        string requested = avatar;
        FileManager fileManager = SelvoroManager.Instance.fileManagerController.fileManager;
        string filePath = Path.Combine(Application.persistentDataPath, requested);
        if (fileManager.CheckForExistFile(filePath))
        {
            avatarImage.sprite = fileManager.GetSpriteFromFile(filePath);
            return;
        }

        byte[] imageBytes = await SelvoroManager.Instance.appApi.DownloadImageAsync(requested);
        if (imageBytes == null || this == null)
            return;
        fileManager.SaveByte(filePath, imageBytes);
        // A later call for another user wins over this slower download.
        if (avatar == requested)
            avatarImage.sprite = Utility.ByteToSprite(imageBytes);
    }
}
