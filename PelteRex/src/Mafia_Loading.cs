/*
 * Runs the loading screen shown before the role cards. Start loads the game icon, joins the voice
 * room, asks the server for player roles, and tweens the slider to its maximum over 3 seconds
 * while updating the percent text. The card panel opens only once both the bar has finished and
 * GetIsPlayerFirstDataReceived(true) has been called; whichever of these happens second calls
 * MoveToSetCardPanel, which returns early until the flag is set.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Mafia_Loading : MonoBehaviour
{
    public Image icon;
    [SerializeField] private Slider loadingbar;
    [SerializeField] private RTLTextMeshPro loadingPercentText;

    /// <summary>
    /// Latched: once true, later calls to GetIsPlayerFirstDataReceived are ignored.
    /// </summary>
    private bool IsPlayerFirstDataReceived;

    void Start()
    {
        GetGameIcon(icon);
        JoinToVoiceRoom();
        MafiaUIGameManager.head.network.PostToServer_GetPlayersRole();
        UpdateLoadingPercentText();

        // If the role data has not arrived when the bar completes, MoveToSetCardPanel returns and
        // the later data call opens the panel instead.
        loadingbar.DOValue(loadingbar.maxValue, 3).OnUpdate(UpdateLoadingPercentText).OnComplete(() =>
        {
            UpdateLoadingPercentText();
            MoveToSetCardPanel();
        });
    }

    private void UpdateLoadingPercentText()
    {
        if (loadingPercentText == null) return;
        // The value is truncated, so 57.8 shows as "57%".
        loadingPercentText.text = ((int)loadingbar.value).ToString() + "%";
    }

    public void MoveToSetCardPanel()
    {
        if (!IsPlayerFirstDataReceived)
            return;

        MafiaUIGameManager.head.panelGame.gameObject.SetActive(true);
        MafiaUIGameManager.head.panelSetplayersRole.gameObject.SetActive(true);
        StartCoroutine(MafiaUIGameManager.head.panelSetplayersRole.PlayShowCard());
    }

    public void GetIsPlayerFirstDataReceived(bool data)
    {
        if (IsPlayerFirstDataReceived)
            return;

        IsPlayerFirstDataReceived = data;
        // Requiring a full bar keeps the panel from opening mid-load; otherwise the tween's
        // completion handler opens it.
        if (IsPlayerFirstDataReceived && loadingbar.value == loadingbar.maxValue)
            MoveToSetCardPanel();
    }

    private void JoinToVoiceRoom()
    {
        var media = MediaStreamController.Resolve();
        if (media == null) return;

        MediaStreamController.PrepareForGameSceneLoad();
        MediaStreamController.NotifyGameSceneActivated();

        // A session that is connected or still joining is kept rather than requesting a second
        // join.
        if (media.CurrentState == MediaStreamController.VoiceState.Connected
            || media.CurrentState == MediaStreamController.VoiceState.Connecting
            || media.CurrentState == MediaStreamController.VoiceState.RequestingJoinInfo)
        {
            SelvoroLog.Log($"[Mafia_Loading] Voice already active (state={media.CurrentState}) — keeping session.");
            return;
        }

        // A missing room yields 0, which skips the join; a missing game falls back to id 33.
        long roomId = SelvoroManager.instance?.gamesManager?.ActiveGame?.room?.Id ?? 0;
        int gameId = SelvoroManager.instance?.gamesManager?.ActiveGame?.Id ?? 33;
        if (roomId > 0)
            media.RequestJoin(roomId, gameId);
    }


    /// <summary>
    /// Uses the cached file when it exists, otherwise downloads the image, shows it and caches it.
    /// </summary>
    private async void GetGameIcon(Image gameImageIcon)
    {
        string gameIcon = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
        if (!string.IsNullOrEmpty(gameIcon))
        {
            string path = Application.persistentDataPath + "\\\\" + gameIcon;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
            {
                if (gameImageIcon != null)
                {
                    gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager
                        .GetSpriteFromFile(path, 250, 250);
                }
            }
            else
            {
                var iconABytes = await SelvoroManager.Instance.appApi.DownloadImageAsync(gameIcon);
                if (iconABytes != null)
                {
                    // The component may have been destroyed during the await; Unity's overloaded
                    // null check catches that.
                    if (this == null) return;
                    Sprite icon = Utility.ByteToSprite(iconABytes);
                    if (icon != null)
                    {
                        if (gameImageIcon != null)
                        {
                            gameImageIcon.sprite = icon;
                        }

                        // Bytes are saved only after they decode into a sprite, so a later load
                        // can read them from the cache.
                        SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, iconABytes);
                    }
                }
            }
        }
    }
}
