/*
 * Fills the end-of-round panel: icon, background, win/lose text and the score line. In offline
 * mode these come from the offline logic; in online mode they come from the network component.
 * When the match is really over, it shows the exit button and plays the final win or lose sound.
 * BackToSelvoro leaves the game by unloading the scene (offline) or exiting the room as a player
 * or viewer (online).
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RTLTMPro;


public class TikTokToeVectory : MonoBehaviour
{
    [SerializeField] Sprite[] icons;
    [SerializeField] Sprite[] Backgrounds;
    [SerializeField] Image Background;
    [SerializeField] Image Icon;
    public RTLTextMeshPro PlayerScore;
    public RTLTextMeshPro EnemyScore;
    public RTLTextMeshPro Scores;
    public RTLTextMeshPro StateText;
    public GameObject ExitBTN;

    public void EndGameState(byte state)
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Result:Start");
        if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:End");
            // Offline, the state byte indexes the sprite arrays directly, so it must be within
            // their bounds.
            Icon.sprite = icons[state];
            Background.sprite = Backgrounds[state];
            TikTokToeManager.head.PlaySound(TikTokToeManager.head.Win_Round, 0.1f);

            // Offline, only state 0 counts as a win; any other value shows the lose text.
            if (state == 0)
            {
                StateText.text = "شما بردید";
            }
            else
            {
                StateText.text = "شما باختید";
            }
            PlayerScore.text = TikTokToeManager.head.OfflineLogic.Players[0].Score.ToString();
            EnemyScore.text = TikTokToeManager.head.OfflineLogic.Players[1].Score.ToString();
            // Combined line such as "3/1", player score first.
            Scores.text = PlayerScore.text + "/" + EnemyScore.text;

            ///پایان بازی _________________________
            if (TikTokToeManager.head.OfflineLogic.FinishGame != 2)
            {
                ExitBTN.SetActive(true);
                TikTokToeManager.head.soundAudioSource.Stop();

                if (TikTokToeManager.head.OfflineLogic.FinishGame == 0)
                {
                    TikTokToeManager.head.PlaySound(TikTokToeManager.head.Win, 0.1f);
                }
                else
                {
                    TikTokToeManager.head.PlaySound(TikTokToeManager.head.Loos, 0.1f);
                }
            }
        }
        else if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Online)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:End");
            // Online, a win means the state matches the local player's mode; sprite index 0 is
            // used for the win and 1 for the loss.
            if (state == (byte)TikTokToeManager.head.Myplayer.playermode)
            {
                StateText.text = "شما بردید";
                Icon.sprite = icons[0];
                Background.sprite = Backgrounds[0];
            }
            else
            {
                StateText.text = "شما باختید";
                Icon.sprite = icons[1];
                Background.sprite = Backgrounds[1];
            }
            PlayerScore.text = TikTokToeManager.head.network.Player_1_Score.ToString();
            EnemyScore.text = TikTokToeManager.head.network.Player_2_Score.ToString();
            Scores.text = PlayerScore.text + "/" + EnemyScore.text;

            if (TikTokToeManager.head.network.FinishGame != 2)
            {
                ExitBTN.SetActive(true);
                TikTokToeManager.head.soundAudioSource.Stop();
                // The final sound compares FinishGame with the local chair number, not with the
                // player's mode as the text check above does.
                if (TikTokToeManager.head.network.FinishGame == TikTokToeManager.head.mypresent.ChairNumber)
                {
                    TikTokToeManager.head.PlaySound(TikTokToeManager.head.Win, 0.1f);
                }
                else
                {
                    TikTokToeManager.head.PlaySound(TikTokToeManager.head.Loos, 0.1f);
                }
            }
        }
    }

    public void BackToSelvoro()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Result:End");
        // Offline just unloads the game scene. Online, players and viewers use different exit
        // calls on the active room.
        if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Offline)
        {
            SelvoroManager.Instance.SceneManage.UnloadLastScene();
        }
        else if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Online)
        {
            if (!TikTokToeManager.head.ClientViewer)
            {
                Present present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.RoomId == SelvoroManager.Instance.gamesManager.ActiveRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id).ToList().FirstOrDefault();

                SelvoroManager.Instance.socketController.ExitRoom(SelvoroManager.Instance.gamesManager.ActiveRoom);
            }
            else
            {
                SelvoroManager.Instance.socketController.ExitRoomAsViewer(SelvoroManager.Instance.gamesManager.ActiveRoom);
            }

        }
    }
}
