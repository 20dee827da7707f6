/*
 * Runs the loading screen before a match. Start kicks off fetching the game icon, logs an
 * analytics start event, hides the sticker and chat buttons and fills the slider over about one
 * second. At the end it logs completion and then either shows the start-turn effect for the client
 * player or asks the server for game state. It then builds the deck, hides itself and shows the
 * two buttons only for a client player in an online game.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class uno_loading : MonoBehaviour
{
    public Image icon;
    public Slider loadingSlider;

    [Header("_Effects_")]
    public GameObject startTurn;
    public GameObject Sticker_Btn;
    public GameObject Chat_Btn;

    void Start()
    {

        GetGameIcon(icon);
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:Start");

        Sticker_Btn.SetActive(false);
        Chat_Btn.SetActive(false);
        StartCoroutine(fillloading());

    }
    public IEnumerator fillloading()
    {

        loadingSlider.value = 0;

        // Ten steps of 0.1 every 0.1 s take about one second.
        while (loadingSlider.value < 1)
        {
            loadingSlider.value += 0.1f;
            yield return new WaitForSeconds(0.1f);

        }
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:End");

        if (uno_manager.head.IsClientPlayer)
        {
            startTurn.SetActive(true);
        }
        else
        {
            // The state request is issued before the deck is built on the next line.
            uno_manager.head.network.GetGameStateFromServer();
        }
        uno_manager.head.factory.StartWithMore4User();

        // Deactivating the object stops this coroutine only at its next yield, so the button setup
        // below still runs.
        gameObject.SetActive(false);

        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online && uno_manager.head.IsClientPlayer)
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

    /// <summary>
    /// The icon is cached under persistentDataPath. A cached file is loaded at 250 × 250; otherwise
    /// the icon is downloaded, converted, shown and saved for next time.
    /// </summary>
    private async void GetGameIcon(Image gameImageIcon)
    {
        string baseUrlIcon = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;

        if (!String.IsNullOrEmpty(baseUrlIcon))
        {
            var path = Application.persistentDataPath + "\\\\" + baseUrlIcon;

            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
            {
                if (gameImageIcon != null)
                    gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(path, 250, 250);

            }
            else
            {
                var iconByteArray = await SelvoroManager.Instance.appApi.DownloadImageAsync(baseUrlIcon);
                if (iconByteArray != null)
                {
                    // Unity's overloaded == is true for a destroyed object, so this stops if the
                    // loading screen was destroyed during the download.
                    if (this == null) return;

                    var icon = Utility.ByteToSprite(iconByteArray);
                    if (icon != null)
                    {
                        if (gameImageIcon != null)
                            gameImageIcon.sprite = icon;

                        SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, iconByteArray);
                    }
                }
            }
        }
    }


}
