/*
 * Drives one game entry in a game list: SetData fills in the localized name, the icon, the
 * player's stats for that game and the locked state, and clicking the entry either opens a room or
 * starts a quick match. Awake must run before SetData, because it caches the Button whose
 * interactable flag SetData sets at the end. The game stays null until SetData assigns it, so
 * clicks before then do nothing.
 */
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class GameInfoPrefab : MonoBehaviour
{
    Button button;
    [SerializeField] Texture2D[] defaultIcon;
    [SerializeField] private Text TxtGameName;
    [SerializeField] RawImage rawImageIcon;
    [SerializeField] Text txtCountPlay;
    [SerializeField] Text txtCountWin;
    [SerializeField] Text txtLevel;
    [SerializeField] GameObject LockPanel;
    [NonSerialized] Game game;
    [NonSerialized] GamesManager _gameManager;
    private void Awake()
    {
        // Falls back to the singleton's manager here; SetData later replaces it with the one
        // passed in.
        if (_gameManager == null)
        {
            _gameManager = SelvoroManager.Instance.gamesManager;
        }
        button = GetComponent<Button>();
        button.onClick.AddListener(Click);
        game = null;
    }

    private void Click()
    {
        if (game is not null)
        {
            SelvoroManager.Instance.gamesManager.ActiveGame = game;
            // Each click builds a fresh room for the game before the room panel is shown.
            game.room = new Room().CreateRoom(game);
            RunGame();
        }
    }

    public void QuickMatchButtonClick()
    {
        if (game != null)
        {
            SelvoroManager.Instance.gamesManager.ActiveGame = game;
            // Only Ids 9 and 11 send a socket quick-match request, both with 0 as the second
            // argument; every other game still gets the quick-match panel below.
            switch (game.Id)
            {
                case 9: SelvoroLog.Log("hokm quick match");
                    SelvoroManager.Instance.socketController.QuickMatch(game, 0); break;
                case 11: SelvoroLog.Log("shelem quick match");
                    SelvoroManager.Instance.socketController.QuickMatch(game, 0); break;//shelem

            }
            SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelQuickMatch130);
        }
    }

    public void RunGame()
    {
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelRoom100);
    }

    /// <summary>
    /// Async void, so callers cannot await it; when the icon has to be downloaded, the stats, lock
    /// panel and button state are applied only after the download finishes.
    /// </summary>
    public async void SetData(GamesManager gameManager, Game gameInfo, bool lockState)
    {
        _gameManager = gameManager;
        game = gameInfo;
        var localString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", gameInfo.Name + "GameName");
        if (localString.IsDone) TxtGameName.text = localString.Result;
        // Otherwise the raw game name is shown.
        else TxtGameName.text = gameInfo.Name;
        if (!string.IsNullOrEmpty(gameInfo.Icon))
        {
            // The icon file is cached under persistentDataPath by its icon name, so a later
            // SetData for the same icon loads it from disk instead of downloading it.
            string path = Application.persistentDataPath + "\\\\" + gameInfo.Icon;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
            {
                SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(rawImageIcon, path);
            }
            else
            {
                // If the download returns null, the icon keeps whatever texture it already had and
                // nothing is written to disk.
                var bytes = await SelvoroManager.Instance.appApi.DownloadImageAsync(gameInfo.Icon, default);
                if (bytes != null)
                {
                    rawImageIcon.texture = Utility.ByteToTexture(bytes);
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, bytes);
                }

            }
        }
        else
        {
            // With no icon name, Ids 1 to 4 map to defaultIcon[0] to [3]; any other Id leaves the
            // texture unchanged.
            switch (gameInfo.Id)
            {
                case 1: rawImageIcon.texture = defaultIcon[0];
                    break;
                case 2:
                    rawImageIcon.texture = defaultIcon[1];
                    break;
                case 3: rawImageIcon.texture = defaultIcon[2];
                    break;
                case 4: rawImageIcon.texture = defaultIcon[3];
                    break;
            }
        }

        if (SelvoroManager.Instance.userData.user.UserGameLevel != null)
        {
            // Only the first entry matching this game's Id is shown.
            var userGames = SelvoroManager.Instance.userData.user.UserGameLevel.ToList().Where(x => x.GameId == gameInfo.Id).ToList();
            if (userGames != null && userGames.Count > 0)
            {
                localString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_CountPlayed");
                // The played count is written only when the lookup has already finished and Played
                // has a value; otherwise the text keeps its previous content.
                if (localString.IsDone && userGames[0].Played.HasValue) txtCountPlay.text = $"{localString.Result} {userGames[0].Played}";
                localString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_Winner");
                if (userGames[0].Winner.HasValue) txtCountWin.text = $"{localString.Result} {userGames[0].Winner.Value}";
                if (userGames[0].GameLevel.HasValue) txtLevel.text = $"{userGames[0].GameLevel.Value}";
            }
        }
        else
        {
            localString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_CountPlayed");
            if (localString.IsDone) txtCountPlay.text = localString.Result + " 0";
            localString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_Winner");
            txtCountWin.text = localString.Result + " 0";
            txtLevel.text = "0";
        }
        // A locked entry shows its lock panel and ignores clicks.
        LockPanel.SetActive(lockState);
        if (lockState == true)
        {
            button.interactable = false;
        }
        else button.interactable = true;
    }
}
