/*
 * Shows a timed loading screen for the active game. On enable it hides the sticker and chat
 * buttons, starts setting the game icon, and runs a coroutine that fills the slider in steps. When
 * the slider reaches 1 it logs the end event and opens the game panel, plus the turn panel and
 * online-only buttons for the client player, then deactivates this object.
 */
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class HokmeLoading : MonoBehaviour
{
    public Image icon;
    public GameObject GamePanel;
    public GameObject TurnPanel;
    public Slider loadingbarslider;
    public GameObject Sticker_Btn;
    public GameObject Chat_Btn;

    private void OnEnable()
    {
        GetGameIcon(icon);
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:Start", null);
        Sticker_Btn.SetActive(false);
        Chat_Btn.SetActive(false);
        // OnEnable runs on each activation, so reopening the screen restarts the fill from zero.
        StartCoroutine(Loading());
    }

    public IEnumerator Loading()
    {
        loadingbarslider.value = 0;
        while (loadingbarslider.value <= 1)
        {
            // Each pass waits 0.4 s then adds 0.1, so reaching 1 takes ten passes, about 4
            // seconds.
            yield return new WaitForSeconds(0.4f);
            loadingbarslider.value += 0.1f;
            if (loadingbarslider.value == 1)
            {
                AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:End", null);
                if (HokmeManager._head.IsClientPlayer)
                {
                    GamePanel.SetActive(true);
                    TurnPanel.SetActive(true);
                    // Deactivating this object stops its coroutines, which ends the loop once this
                    // pass finishes.
                    gameObject.SetActive(false);
                    if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
                    {
                        Sticker_Btn.SetActive(true);
                        Chat_Btn.SetActive(true);
                    }
                    else
                    {
                        Sticker_Btn.SetActive(false);
                        Chat_Btn.SetActive(false);
                    }
                }
                else if (!HokmeManager._head.IsClientPlayer)
                {
                    GamePanel.SetActive(true);
                    gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Async void runs fire-and-forget. A cached file is loaded as a 250 by 250 sprite; otherwise
    /// the image is downloaded, shown and saved to the same path.
    /// </summary>
    private async void GetGameIcon(Image gameImageIcon)
    {
        var url = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
        if (!string.IsNullOrEmpty(url))
        {
            string imagePath = Application.persistentDataPath + "\\\\" + url;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(imagePath))
            {
                if (gameImageIcon != null)
                {
                    gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(imagePath, 250, 250);
                }
            }
            else
            {
                var imageBytes = await SelvoroManager.Instance.appApi.DownloadImageAsync(url, default(CancellationToken));
                if (imageBytes != null)
                {
                    // Unity's equality treats a destroyed component as null, so this exits if the
                    // screen was destroyed during the download.
                    if (this == null)
                        return;
                    var gameIcon = Utility.ByteToSprite(imageBytes);
                    if (gameIcon != null)
                    {
                        if (gameImageIcon != null)
                        {
                            gameImageIcon.sprite = gameIcon;
                        }
                        SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(imagePath, imageBytes);
                    }
                }
            }
        }
    }
}
