/*
 * Runs the loading screen. Start loads the game icon, logs a start analytics event, hides the
 * sticker and chat buttons and starts fillSlider. fillSlider raises the slider by 10 every quarter
 * second until it reaches its maximum. It then logs an end event and shows sticker and chat only
 * to an online player who is not a viewer. Finally it hides the loading object and shows the turn
 * panel. GetGameIcon uses a cached file under the persistent data path when present; otherwise it
 * downloads, converts and caches the image.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TikTokToeLoading : MonoBehaviour
{
    public Image            icon;
    public Slider           slider;
    public GameObject       TurnPanel;
    public GameObject       Exit_btn;
    public GameObject       Sticker_Btn;
    public GameObject       Chat_Btn;
    
    

    private void Start()
    {
        GetGameIcon(this.icon);
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading" + ":Start");
        Sticker_Btn.SetActive(false);
        Chat_Btn.SetActive(false);
        StartCoroutine(fillSlider());
    }

    public IEnumerator fillSlider()
    {
        slider.value = 0;
        // Example: with maxValue 100 the loop runs ten times, about 2.5 seconds; the slider clamps
        // its value at maxValue, so a step past it still ends the loop.
        while(slider.value < slider.maxValue)
        {
            yield return new WaitForSeconds(0.25f);
            slider.value += 10f;
        }
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading" + ":End");
        if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Online)
        {
            if (!TikTokToeManager.head.ClientViewer)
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
        else
        {
            Sticker_Btn.SetActive(false);
            Chat_Btn.SetActive(false);
        }
        
        gameObject.SetActive(false);
        
        TurnPanel.SetActive(true);
    }
    
    private async void GetGameIcon(Image gameImageIcon)
    {
        var url = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
        // An empty icon url leaves the image as it is.
        if (string.IsNullOrEmpty(url)) return;

        // The url itself forms the cache file name, so the same url finds the cached file on later
        // runs.
        var path = Application.persistentDataPath + "\\\\" + url;

        if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
        {
            if (gameImageIcon != null)
            {
                gameImageIcon.sprite =
                    SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(path, 250, 250);
            }

            return;
        }


        var downloadImage = await SelvoroManager.Instance.appApi.DownloadImageAsync(url);
        if (downloadImage != null)
        {

            // Unity's equality override makes this true once the component has been destroyed
            // during the await, so a closed screen is not written to.
            if (this == null) return;
            
            var sprite = Utility.ByteToSprite(downloadImage);
            if (sprite != null)
            {
                if (gameImageIcon != null)
                {
                    gameImageIcon.sprite = sprite;
                }

                // Bytes are cached only after they converted to a sprite, so data that fails
                // conversion is never saved.
                SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, downloadImage);
            }
        }
    }
}
