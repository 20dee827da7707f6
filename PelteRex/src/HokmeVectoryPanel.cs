/*
 * Runs the end-of-game panel for Hokm. Awake freezes its animator and hides the in-game history
 * and score buttons. FillWinPanel fills the four portrait and name slots, winners first, and
 * starts the animation by setting the animator speed to 1. BackToSelvoro leaves the room as a
 * player or viewer when online, and unloads the game scene when offline.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using RTLTMPro;
using System.Linq;

public class HokmeVectoryPanel : MonoBehaviour
{
    [Header("Track Transforms")]
    public RectTransform HistoryTransform;
    public RectTransform ScoreTransform;
    public RectTransform trans;
    public HokmeMenu menu;
    public List<RTLTextMeshPro> PlayerName = new List<RTLTextMeshPro>();
    public List<ProfileImage> profiles = new List<ProfileImage>();
    /// <summary>
    /// Filled by fill_teams_profile with two Present entries per team, ordered by chair number.
    /// </summary>
    public List<Present> my_team_Profile = new List<Present>();
    public List<Present> enemy_team_Profile = new List<Present>();

    public Text FinishGameMode;
    public Image GameMode;
    public Animator anim;

    public GameObject History_Btn_InGame;
    public GameObject Score_Btn_InGame;

    public bool UseAnalytic;

    public void Awake()
    {
        // A speed of 0 holds the panel's animation until FillWinPanel sets it to 1.
        anim.speed = 0;
        History_Btn_InGame.SetActive(false);
        Score_Btn_InGame.SetActive(false);

    }

    /// <summary>
    /// Fills all four slots from Names, so Names must hold at least four entries. The portraits
    /// come from the room's Presents, indexed by each network player's index.
    /// </summary>
    public void SortingPlayersWithChairNumber(System.Collections.Generic.List<string> Names, List<string> Scores)
    {
        SetResultIcon();


        for (int i = 0; i < 4; i++)
        {
            PlayerName[i].text = Names[i];
            profiles[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[HokmeManager._head.network.Players[i].index].user);
        }


    }


    public void SetResultIcon()
    {
        // Plays the win sound once team 1 reaches 7 rounds, and the lose sound below that.
        if (HokmeManager._head.table.team_1_round >= 7)
        {
            HokmeManager._head.PlaySound(HokmeManager._head.Win);
        }
        else
        {
            HokmeManager._head.PlaySound(HokmeManager._head.Loos);
        }
    }

    public void BackToSelvoro()
    {
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {

            #region Leave Room As Player
            // A seated player and a viewer leave through different socket calls.
            if (HokmeManager._head.IsClientPlayer)
            {
                var presentclient = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => ((x.RoomId == SelvoroManager.Instance.gamesManager.ActiveRoom.Id) && (x.UserId == SelvoroManager.Instance.userData.user.Id))).ToList().FirstOrDefault();
                SelvoroManager.Instance.socketController.ExitRoom(SelvoroManager.Instance.gamesManager.ActiveRoom);
            }
            #endregion
            #region Leave Room As Viewer
            else if (!HokmeManager._head.IsClientPlayer)
            {
                SelvoroManager.Instance.socketController.ExitRoomAsViewer(SelvoroManager.Instance.gamesManager.ActiveRoom);
            }
            #endregion

        }
        else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Quit");
            SelvoroManager.Instance.SceneManage.UnloadLastScene();


        }

    }

    #region Win Panel Fill
    public void fill_teams_profile()
    {
        // Chairs 0 and 2 form one team and chairs 1 and 3 the other, so the local player's chair
        // decides which pair counts as "my team".
        if (HokmeManager._head.ClientPlayer.ChairNumber == 0 || HokmeManager._head.ClientPlayer.ChairNumber == 2)
        {
            // The lists are appended to and never cleared, so only the first two entries of each
            // are read by FillWinPanel.
            my_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 0));
            my_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 2));
            enemy_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 1));
            enemy_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 3));
        }
        else
        {
            my_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 1));
            my_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 3));
            enemy_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 0));
            enemy_team_Profile.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.ChairNumber == 2));
        }

    }

    public void FillWinPanel(GameResult mypresent_gameresult)
    {
        HistoryTransform.SetParent(trans);
        ScoreTransform.SetParent(trans);

        // GameMode 2 logs the Offline end event and 32 logs the Online one; any other value logs
        // nothing.
        if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode == (byte)2)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:End");
        }
        else if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode == (byte)32)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:End");
        }

        fill_teams_profile();
        gameObject.SetActive(true);
        menu.HistoryPanel.transform.SetParent(this.transform);
        // Slots 0 and 1 always show the winning team and slots 2 and 3 the losing team, so the two
        // branches swap which list fills which pair.
        if (mypresent_gameresult.GameState == GameResult.State.Win)
        {
            HokmeManager._head.PlaySound(HokmeManager._head.Win);
            profiles[0].SetImageByUser(my_team_Profile[0].user);
            profiles[1].SetImageByUser(my_team_Profile[1].user);

            profiles[2].SetImageByUser(enemy_team_Profile[0].user);
            profiles[3].SetImageByUser(enemy_team_Profile[1].user);

            PlayerName[0].text = my_team_Profile[0].user.Name;
            PlayerName[1].text = my_team_Profile[1].user.Name;

            PlayerName[2].text = enemy_team_Profile[0].user.Name;
            PlayerName[3].text = enemy_team_Profile[1].user.Name;
        }
        else
        {
            HokmeManager._head.PlaySound(HokmeManager._head.Loos);
            profiles[0].SetImageByUser(enemy_team_Profile[0].user);
            profiles[1].SetImageByUser(enemy_team_Profile[1].user);

            profiles[2].SetImageByUser(my_team_Profile[0].user);
            profiles[3].SetImageByUser(my_team_Profile[1].user);

            PlayerName[0].text = enemy_team_Profile[0].user.Name;
            PlayerName[1].text = enemy_team_Profile[1].user.Name;

            PlayerName[2].text = my_team_Profile[0].user.Name;
            PlayerName[3].text = my_team_Profile[1].user.Name;
        }
        anim.speed = 1;
    }
    #endregion
}
