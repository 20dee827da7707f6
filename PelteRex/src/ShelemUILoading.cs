/*
 * Runs the loading screen shown before a Shelem game. On Start it loads the game icon and creates
 * the cards. If card creation succeeds, it tweens the slider up by 80 over three seconds and then
 * tells the server it is ready. EndLoading adds the last 20, shows the game panel, starts the turn
 * rotation for the given seat and hides the loading screen. The percent label is refreshed from
 * the slider's value on every tween update.
 */
using RTLTMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ShelemUILoading : MonoBehaviour
{
    public Image icon;
    [SerializeField]
    private Slider loadingBar;
    [SerializeField]
    private RTLTextMeshPro loadingPercentText;
    [SerializeField]
    private ShelemCardCreator shelemCardCreator;
    public GameObject GamePanel;
    void Start()
    {
        GetGameIcon(icon);
        StartLoading();
    }

    private void UpdateLoadingPercentText()
    {
        if (loadingPercentText == null)
        {
            return;
        }

        // The value is truncated, so a slider at 79.6 shows 79%.
        loadingPercentText.text = ((int)loadingBar.value).ToString() + "%";
    }

    [ContextMenu("test")]
    public void StartLoading()
    {
        gameObject.SetActive(true);
        // Starting from 0 lets the two tweens, +80 and then +20, end at 100.
        loadingBar.value = 0;

        LoadCards();
    }

    public void EndLoading(byte turn)
    {
        loadingBar
            .DOValue(loadingBar.value + 20, 1)
            .OnUpdate(UpdateLoadingPercentText)
            .OnComplete(() =>
            {
                UpdateLoadingPercentText();
                GamePanel.SetActive(true);
                ShelemUIManager.Instance.setTurnPanel.StartRotation(turn);
                gameObject.SetActive(false);
            });
    }

    private void LoadCards()
    {
        // When CreateCards returns false, the bar stays at 0 and no ready message is posted to the
        // server.
        if (shelemCardCreator.CreateCards())
        {
            loadingBar
                .DOValue(loadingBar.value + 80, 3)
                .OnUpdate(UpdateLoadingPercentText)
                .OnComplete(() =>
                {
                    UpdateLoadingPercentText();
                    ShelemUIManager.Instance.network.PostToServer_ReadyForGame();

                });

        }
    }

    private async void GetGameIcon(Image gameImageIcon)
    {
        var url = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
        if (!string.IsNullOrEmpty(url))
        {
            // The icon is cached under the persistent data path, keyed by its URL. An existing
            // file is loaded directly and no download happens.
            var filePath = Application.persistentDataPath + "\\\\" + url;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(filePath))
            {
                if (gameImageIcon != null)
                {
                    gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(filePath);
                }
                return;
            }
            var result = await SelvoroManager.Instance.appApi.DownloadImageAsync(url);
            if (result != null)
            {
                // After the await, the component may have been destroyed. Unity's equality makes a
                // destroyed object compare equal to null, so the icon is then neither set nor
                // cached.
                if (this == null)
                {
                    return;
                }

                var s = Utility.ByteToSprite(result);
                if (s != null)
                {
                    if (gameImageIcon != null)
                    {
                        gameImageIcon.sprite = s;
                    }
                    // Only bytes that decoded into a sprite are written to the cache.
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(filePath, result);
                }
            }
        }
    }
}
