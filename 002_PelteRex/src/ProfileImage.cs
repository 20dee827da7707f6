using System.IO;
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

    public async void SetImageByUser(User user)
    {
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
