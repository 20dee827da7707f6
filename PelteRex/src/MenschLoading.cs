/*
 * Runs the loading screen. Start begins fetching the game icon, logs a start event, hides the
 * sticker and chat buttons and starts LoadGame. LoadGame fills the bar over time and then hands
 * off by mode: offline and online players see the TurnPanel spin to the starting turn, and viewers
 * go straight to the GamePanel. An end event is logged at the finish.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
public class MenschLoading : MonoBehaviour
{
    public Image icon;
    public Slider loadingBar;
    public GameObject Sticker_Btn;
    public GameObject Chat_Btn;

    // Start is called before the first frame update
    void Start()
    {
        GetGameIcon(icon);
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:Start");
        Sticker_Btn.SetActive(false);
        Chat_Btn.SetActive(false);
        StartCoroutine(LoadGame());
    }

    private IEnumerator LoadGame() {
        loadingBar.value = 0;
        // The bar advances 0.2 every 0.3 seconds, so a maxValue of 1 takes about five steps,
        // roughly 1.5 seconds. Slider clamps its value at maxValue, so the equality check below
        // holds after the loop.
        while (loadingBar.value < loadingBar.maxValue) {
            yield return new WaitForSeconds(0.3f);
            loadingBar.value += 0.2f;
        }

        if (loadingBar.value == loadingBar.maxValue) {
            if (MenschManager.head.Mode == MenschManager.GameMode.Offline) {
                MenschManager.head.TurnPanel.gameObject.SetActive(true);
                // Offline, the starting turn comes from the local logic; online, it comes from the
                // room's StarterChairNum.
                int turn = MenschManager.head.logic.GetTurn();
                MenschManager.head.TurnPanel.StartRotate(turn);
                this.gameObject.SetActive(false);
                Sticker_Btn.SetActive(false);
                Chat_Btn.SetActive(false);
            } else if (MenschManager.head.Mode == MenschManager.GameMode.Online) {
                if (MenschManager.head.IsViewer) {
                    MenschManager.head.GamePanel.gameObject.SetActive(true);
                    this.gameObject.SetActive(false);
                } else {
                    int turn = SelvoroManager.Instance.gamesManager.ActiveRoom.StarterChairNum.Value;
                    MenschManager.head.LoadingPanel.gameObject.SetActive(false);
                    MenschManager.head.TurnPanel.gameObject.SetActive(true);
                    MenschManager.head.TurnPanel.StartRotate(turn);
                    // Only online players get the sticker and chat buttons back.
                    Sticker_Btn.SetActive(true);
                    Chat_Btn.SetActive(true);
                }
            }
        }

        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Loading:End");
    }
    
    /// <summary>
    /// Loads the icon from a cached file under persistentDataPath when one exists. Otherwise it
    /// downloads the icon, sets it and saves the bytes to that path so later loads use the cache.
    /// It runs as async void, so loading continues without waiting for it.
    /// </summary>
    private async void GetGameIcon(Image gameImageIcon) {
        string fileName = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
        if (!string.IsNullOrEmpty(fileName)) {
            var path = Application.persistentDataPath + "\\\\" + fileName;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path)) {
                if (gameImageIcon != null) {
                    gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(path, 250, 250);
                }

            } else {
                var bytes = await SelvoroManager.Instance.appApi.DownloadImageAsync(fileName);
                if (bytes != null) {
                    // The component may have been destroyed during the await; Unity's == null
                    // check ends the method in that case.
                    if (this == null) {
                        return;
                    }

                    var sprite = Utility.ByteToSprite(bytes);
                    if (sprite != null) {
                        if (gameImageIcon != null) {
                            gameImageIcon.sprite = sprite;
                        }

                        //save file
                        SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, bytes);
                    }
                }
            }
        }
    }
}
