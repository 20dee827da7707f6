/*
 * Builds the end-of-game results board and handles leaving the game. EndGame runs its body only
 * once, thanks to a flag. It pairs the six parallel UI lists into row objects and ranks the
 * players with SortingPlayersByGameResult. Each ranked player is then written into its row,
 * surplus boards are removed, and a win or lose sound plays depending on who ranks first. Ranking
 * uses board position offline and the network standings online. BackToSelvoro tears down the
 * offline scene, or leaves the online room as either a player or a viewer.
 */
using UnityEngine;
using RTLTMPro;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;
using PelteRex;
using TMPro;
using System.Linq;
using UnityEngine.Networking;

public class SnakeAndLaddersVictory : MonoBehaviour
{
    public List<GameObject> playersBoard = new List<GameObject>();
    public List<ProfileImage> Profiles = new List<ProfileImage>();
    public List<Image> Grounds = new List<Image>();
    public List<RTLTextMeshPro> Names = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Scores = new List<RTLTextMeshPro>();
    public List<SnakeAndLaddersPlayerPanel> Playerstable = new List<SnakeAndLaddersPlayerPanel>();
    /// <summary>
    /// Once set, later EndGame calls do nothing, so Playerstable only ever gets its six rows.
    /// </summary>
    bool fillpanel;

    public void EndGame()
    {
        if (!fillpanel)
        {
            fillpanel = true;
            if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
            {
                AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:End", null);
                SelvoroLog.Log(SelvoroManager.Instance.gamesManager.ActiveGame.GameMode.ToString() + " 11111111111111111111111111111111111111");
            }
            else if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
            {
                AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:End", null);
                SelvoroLog.Log(SelvoroManager.Instance.gamesManager.ActiveGame.GameMode);
            }
            //نمایش گروه رنگی و محل قرار گرفتن بازیکنان
            for (byte PID = 0; PID < 6; PID++)
            {
                // Profiles, Grounds, Names and Scores are indexed 0 to 5 in step, so each list
                // needs at least six entries, and row N gathers entry N of each.
                SnakeAndLaddersPlayerPanel temp = new SnakeAndLaddersPlayerPanel { profile = Profiles[PID], Ground = Grounds[PID], UserName = Names[PID], Score = Scores[PID] };
                Playerstable.Add(temp);
            }//for (byte PID = 0; PID < 6; PID++)
            Playerstable[0].Score.text = "100";
            SelvoroLog.Log("win");
            var PlayerView = SortingPlayersByGameResult();
            // Row i shows the i-th ranked player, coloured by that player's own index rather than
            // by rank.
            for (byte i = 0; i < SnakeAndLaddersManager.Head.players.Count; i++)
            {
                Playerstable[i].Ground.color = (SnakeAndLaddersManager.Head.PlayersColor[PlayerView[i].index]);
                // Names and pictures are filled only when user data exists, so they stay as they
                // were otherwise.
                if (SnakeAndLaddersManager.Head.playersUser.Count > 0)
                {
                    Playerstable[i].UserName.text=PlayerView[i].user.Name;
                    Playerstable[i].profile.SetImageByUser(PlayerView[i].user);
                }
            }//for (byte i = 0; i < SnakeAndLaddersManager.Head.players.Count; i++)
            DeleteUselessProfiles();
            // The first player after sorting is taken as the winner; the win sound plays only if
            // that is this client's own user.
            if (PlayerView.First().user == SnakeAndLaddersManager.Head.MyPresent.user)
            {
                SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Win, 0.1f);

            }
            else
            {
                SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Loos, 0.1f);
            }
        }
    }

    public void DeleteUselessProfiles()
    {
        // One board is removed from the end for each seat not filled out of six; with six or more
        // present, the range is zero or less and nothing is removed.
        int Range = 6 - SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Count;
        for (int i = 0; i < Range; i++)
        {
            Destroy(playersBoard.Last());
            playersBoard.Remove(playersBoard.Last());
        }

    }

    #region "بازگشت به رضی بعد از اتمام بازی"
    public void BackToSelvoro()
    {

        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Result:End", null);

        //اگر حالت بازی در آفلاین است
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {
            if (SnakeAndLaddersManager.Head != null)
            {
                // The manager's object is destroyed before the last scene is unloaded.
                Destroy(SnakeAndLaddersManager.Head.gameObject);
            }
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Quit", null);
            SelvoroManager.Instance.SceneManage.UnloadLastScene();
            return;
        }    //if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        else
            //اگر حالت بازی در آنلاین است
            if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
        {
            //اگر کاربر جاری بازیگر مسابقه باشد
            if (!SnakeAndLaddersManager.Head.IsViewer)
            {
                SelvoroManager.Instance.gamesManager.ActiveRoom.Presents
                .Where(x => x.RoomId == SelvoroManager.Instance.gamesManager.ActiveRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id)
                .ToList()
                .FirstOrDefault();
                // A participant leaves through the normal room exit, while a viewer uses the
                // separate viewer exit below.
                SelvoroManager.Instance.socketController.ExitRoom(SelvoroManager.Instance.gamesManager.ActiveRoom);

            }//if(!SnakeAndLaddersManager.Head.IsViewer)
            else if (SnakeAndLaddersManager.Head.IsViewer)
            {
                SelvoroManager.Instance.socketController.ExitRoomAsViewer(SelvoroManager.Instance.gamesManager.ActiveRoom);
            }//else if(SnakeAndLaddersManager.Head.IsViewer)
        }//else
    }//public void BackToSelvoro()
    #endregion

    #region "مرتب سازی نتایج ختمی بازیکنان"
    public List<SnakeAndLaddersPlayer> SortingPlayersByGameResult()
    {
        List<SnakeAndLaddersPlayer> TempPlayer = new List<SnakeAndLaddersPlayer>();

        SnakeAndLaddersNetwork network = SnakeAndLaddersManager.Head.network;

        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {

            // Offline, the player furthest along the board ranks first; because LINQ ordering is
            // stable, players on the same cell keep their order in players.
            TempPlayer = SnakeAndLaddersManager.Head.players.OrderByDescending(player => player.MyCell.Cellindex).ToList();
        }//  if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        else if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
        {
            TempPlayer.Clear();
            // The sorted list is assigned back to network.results, so the standing order persists
            // on the network object.
            network.results = network.results.OrderBy(x => x.StandingPriority).ToList();
            for (int i = 0; i < SnakeAndLaddersManager.Head.players.Count; i++)
            {
                // Each standing's chair number selects the player at that position in players, so
                // results needs at least as many entries as there are players.
                TempPlayer.Add(SnakeAndLaddersManager.Head.players[(int)network.results[i].ChairNumber.Value]);
            }
        }// else if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
        return TempPlayer;
    }//public List<SnakeAndLaddersPlayer> SortingPlayersByGameResult()
    #endregion
}//SnakeAndLaddersVictory



/// <summary>
/// A plain holder grouping the four UI elements of one results row.
/// </summary>
public class SnakeAndLaddersPlayerPanel
{
    public Image Ground;
    public RTLTextMeshPro UserName;
    public ProfileImage profile;
    public RTLTextMeshPro Score;
}//public class SnakeAndLaddersPlayerPanel
