/*
 * Runs the game's loading screen, which sets the game icon from a cached file or a download and
 * logs start and end analytics events. A coroutine fills a progress bar in timed steps, then opens
 * the turn panel and starts the first turn. Online, the sticker and chat buttons come back only
 * for players who are not viewers, and the screen then deactivates itself.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
public class SnakeAndLaddersLoading : MonoBehaviour
{
    public Image icon;
    public Slider bar;
    public GameObject TurnPanel, Sticker_Btn, Chat_Btn;
    public RTLTextMeshPro tipsBody;
    void Start()
    {
        GetGameIcon(icon);
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:Start");
        Sticker_Btn.SetActive(false);
        Chat_Btn.SetActive(false);
        StartCoroutine(Loading());
    }
    public System.Collections.IEnumerator Loading()
    {
        bar.value = 0.0f;
        // Adds 15 every 0.2 seconds. With maxValue 100 that is seven steps, about 1.4 seconds, and
        // the last step is clamped to 100 by the slider. A maxValue of 1 or less skips the wait
        // entirely.
        while (bar.value < bar.maxValue - 1)
        {
            yield return new WaitForSeconds(0.2f);
            bar.value += 15;
        }
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
        {
            TurnPanel.SetActive(true);
            SnakeAndLaddersManager.Head.turn_panel.LetsStartTurn();

            if (!SnakeAndLaddersManager.Head.IsViewer)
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
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {
            TurnPanel.SetActive(true);
            SnakeAndLaddersManager.Head.turn_panel.LetsStartTurn();
        }
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:End");
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Async void, so the caller does not wait; the icon may appear after loading has started. An
    /// empty icon name leaves the image unchanged.
    /// </summary>
    private async void GetGameIcon(Image gameImageIcon)
    {
        var icon = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
        if (!string.IsNullOrEmpty(icon))
        {
            var path = Application.persistentDataPath + "\\\\" + icon;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
            {
                if (gameImageIcon != null)
                    gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager
                        .GetSpriteFromFile(path, 250, 250);
            }
            else
            {
                var byteArray = await SelvoroManager.Instance.appApi.DownloadImageAsync(icon);
                if (byteArray != null)
                {
                    // Unity's overloaded equality makes this true when the component was destroyed
                    // during the download, which stops work on a dead object.
                    if (this == null)
                    {
                        return;
                    }
                    var sprite = byteArray.ByteToSprite();
                    if (sprite != null)
                    {
                        if (gameImageIcon != null)
                            gameImageIcon.sprite = sprite;
                        // The bytes are cached only when they convert to a sprite, so the next
                        // start can load the icon from the file instead of downloading it again.
                        SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, byteArray);
                    }
                }
            }
        }
    }
}
