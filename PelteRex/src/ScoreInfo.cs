/*
 * Fills one score row either from a player's level record for a game or from a bare game entry.
 * The level version finds the game's name in GamesManager.ServerGames, fills localized labels from
 * the StingTabel string table and shows the score and slider progress; the game version shows
 * zeroed labels and tries to load the game's icon from local storage. gamesManager is cached in
 * Awake, so SetData needs this component to have awakened first.
 */
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Localization.Settings;

public class ScoreInfo : MonoBehaviour
{
    [SerializeField] private Text txtGameName;
    [SerializeField] private Text txtPlayed;
    [SerializeField] private Text txtWin;
    [SerializeField] private Text txtLevel;
    [SerializeField] private Slider slider;
    [SerializeField] private RawImage icon;

    [System.NonSerialized]private GamesManager gamesManager;
    private void Awake()
    {
        gamesManager = SelvoroManager.Instance.gamesManager;
    }

    #region functions
    public void SetData(UserGameLevel gameLevel)
    {
        // Nothing is updated when ServerGames is null or no matching name is found, so the row
        // keeps what it showed before.
        if (gamesManager.ServerGames != null)
        {
            string keyName=string.Empty;

          
            for (int i = 0; i < gamesManager.ServerGames.Count; i++)
            {
                // Entries with Id 2 are skipped, so a record with GameId 2 never finds a name and
                // the method returns early.
                if(gamesManager.ServerGames[i].Id!=2)
                   if (gamesManager.ServerGames[i].Id == gameLevel.GameId)
                   {
                        keyName = gamesManager.ServerGames[i].Name;
                        break;
                   }
            }
            if(string.IsNullOrEmpty(keyName)) 
                return;

            var operationHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", keyName + "GameName");
            // A label is set only if its localized string is ready immediately; nothing waits for
            // a still-loading operation, which leaves that text unchanged.
            if (operationHandle.IsDone)
            {
                txtGameName.text = operationHandle.Result;
            }
            // Also stores this record as the GamesManager's current gameLevel.
            SelvoroManager.Instance.gamesManager.gameLevel = gameLevel;
            operationHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_Winner");
            if (operationHandle.IsDone)
            {
                txtWin.text = $"{operationHandle.Result} {gameLevel.Winner}";
            }
            operationHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_CountPlayed");
            if (operationHandle.IsDone)
            {
                txtPlayed.text = $"{operationHandle.Result} {gameLevel.Played}";
            }

            var score = gameLevel.GetScore(gameLevel);
            // The int cast drops any fraction, so a score of 12.7 shows as 12, while the slider
            // gets progress from the unrounded score.
            txtLevel.text = $"{(int)score}";
            slider.value = gameLevel.GetProgressValue(score);
        }
    }

    public void SetData(Game game)
    {
        if (game != null)
        {
            var operationHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", game.Name + "GameName");
            if (operationHandle.IsDone)
            {
                txtGameName.text = operationHandle.Result;
            }
            operationHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_Winner");
            if (operationHandle.IsDone)
            {
                // Writes a colon and a literal zero, unlike the level version, which puts the real
                // count after a space.
                txtWin.text = operationHandle.Result + " : 0";
            }
            operationHandle = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", "ScoreInfo_CountPlayed");
            if (operationHandle.IsDone)
            {
                txtPlayed.text = operationHandle.Result + " : 0";
            }

            txtLevel.text = $"0";
            slider.value = 0;


            // An empty Icon leaves the current texture; otherwise the file under
            // persistentDataPath is loaded when it exists, else the shared SelvoroManager texture
            // is used if set.
            if (!string.IsNullOrEmpty(game.Icon))
            {
                string path = Application.persistentDataPath + "\\\\" + game.Icon;
                if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
                {
                    SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(icon, path);
                }
                else
                {
                    if (SelvoroManager.Instance.texture != null)
                    {
                        icon.texture = SelvoroManager.Instance.texture;
                    }
                }
            }

        }
    }
    #endregion
}
