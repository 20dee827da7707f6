/*
 * Fills one game row of a user profile. It finds the game in ServerGames by GameId, shows its
 * Farsi name and icon, then writes the level and win values. The icon is loaded from a cached file
 * when present; otherwise it is downloaded, shown and saved under the same path for later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cysharp.Threading.Tasks;
using RTLTMPro;

public class UserProfileGameItem : MonoBehaviour
{
    [Space(20)]
    [Header("Button")]
    public Button userProfileGameItemButton;

    [Space(20)]
    [Header("Game")]
    public RawImage userProfileGameImage;
    public RTLTextMeshPro userProfileGameNametext;

    [Space(20)]
    [Header("Level-Rank")]
    public Image userProfileLevelBarImage;
    public RTLTextMeshPro userProfileGameLevelText;
    public RTLTextMeshPro userProfileGameWinText;

    private void Start()
    {
        userProfileGameItemButton.onClick.AddListener(UserProfileGameItemButtonClick);
    }

    private void Update()
    {

    }
    /// <summary>
    /// The loop keeps the index of the last game whose Id matches, starting from 255 when nothing
    /// matches. Any exception in the body, such as an out-of-range index, ends the method silently,
    /// leaving the remaining fields unchanged.
    /// </summary>
    public async void SetData(UserGameLevel userGameLevel)
    {
        try
        {
            byte gameCounter = 255;
            for (byte i = 0; i < SelvoroManager.Instance.userData.ServerGames.Count; i++)
            {
                if (SelvoroManager.Instance.userData.ServerGames[i].Id == userGameLevel.GameId)
                {
                    gameCounter = i;
                }
            }

            // Checks the server name for emptiness but displays Helper.GetFarsiGameName for the
            // game's Id.
            if (!string.IsNullOrEmpty(SelvoroManager.Instance.userData.ServerGames[gameCounter].Name))
            {
                this.userProfileGameNametext.text = Helper.GetFarsiGameName(SelvoroManager.Instance.userData.ServerGames[gameCounter].Id);
            }

            if (!string.IsNullOrEmpty(SelvoroManager.Instance.userData.ServerGames[gameCounter].Icon))
            {
                string filePath = Application.persistentDataPath + "\\\\" + SelvoroManager.Instance.userData.ServerGames[gameCounter].Icon;
                if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(filePath))
                {
                    SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(userProfileGameImage, filePath);
                }
                else
                {
                    var imageResult = await SelvoroManager.Instance.appApi.DownloadImageAsync(SelvoroManager.Instance.userData.ServerGames[gameCounter].Icon);
                    if (imageResult != null)
                    {
                        this.userProfileGameImage.texture = Utility.ByteToTexture(imageResult);
                        SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(filePath, imageResult);
                    }
                }
            }


            // The level and win text are written only after the icon step, including any awaited
            // download, has finished.
            this.userProfileGameLevelText.text = userGameLevel.GameLevel.ToString();
            this.userProfileGameWinText.text = userGameLevel.Winner.ToString();
        }
        catch { }
    }

    public void UserProfileGameItemButtonClick()
    {
    }
}
