/*
 * Shows the end-of-game results screen for Mensch. It logs end analytics and builds players in
 * finishing order: offline from logic.players, online from server results sorted by
 * StandingPriority. It then keeps only seated or ready players and fills name and profile slots in
 * that order. Panels left without a player are destroyed. The win or loss sound depends on whether
 * the first-placed player is the local one. Back_To_Selvoro leaves by unloading the scene offline
 * or exiting the room online.
 */
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenschVictory : MonoBehaviour
{
    public List<ProfileImage> ProfilesImage = new List<ProfileImage>();
    public List<RTLTextMeshPro> UserNames = new List<RTLTextMeshPro>();
    public List<GameObject> fill_PlayersPanel = new List<GameObject>();
    public bool finishgame;

    /// <summary>
    /// Finishing order, filled by OrderPlayers and then filtered in Victory.
    /// </summary>
    List<MenschPlayer> players = new List<MenschPlayer>();
    public void Victory()
    {
        if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:End");
        }
        else if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:End");
        }
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Result:Start");
        gameObject.SetActive(true);
        finishgame = true;
        // Ordering runs before filtering, so the filter removes entries without disturbing the
        // rank order of the rest.
        OrderPlayers();

        if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            players = players.Where(p => p.MyPresent.IsSeat == true).ToList();
        }
        else
        {
            // Offline, players whose index is below the number of ready presents are kept. For
            // example, 3 ready keeps indices 0, 1 and 2.
            var count = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList().Count;
            players = players.Where(x => x.index < count).ToList();
        }

        // Slot i of UserNames, ProfilesImage and fill_PlayersPanel shows the player ranked i. Any
        // panel not added here is destroyed below.
        List<GameObject> use = new List<GameObject>();
        for (int i = 0; i < players.Count; i++)
        {
            UserNames[i].text = players[i].Name.text;
            ProfilesImage[i].SetImageByUser(players[i].MyPresent.user);
            use.Add(fill_PlayersPanel[i]);
        }
        for (int i = 0; i < fill_PlayersPanel.Count; i++)
        {
            if (use.Contains(fill_PlayersPanel[i]) == false)
            {
                Destroy(fill_PlayersPanel[i]);
            }
        }

        // The first entry is the top finisher, so this needs the filtered list to hold at least
        // one player.
        if (players[0].MyPresent == MenschManager.head.MyPresent)
        {
            MenschManager.head.PlaySound(MenschManager.head.WinGame, 0.1f);
        }
        else
        {
            MenschManager.head.PlaySound(MenschManager.head.LoosGame, 0.1f);
        }
    }
    public void OrderPlayers()
    {
        // Offline order is the order of logic.players, with each entry's index mapped into
        // MenschManager.head.players.
        if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
        {
            for (int i = 0; i < MenschManager.head.logic.players.Count; i++)
            {
                players.Add(MenschManager.head.players[MenschManager.head.logic.players[i].index]);
            }
        }
        else if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            players.Clear();
            var count = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList().Count;
            // Sorts ascending by StandingPriority and stores the sorted list back on the network
            // object. The first count entries, where count is the number of ready presents, then
            // become the ranking via their ChairNumber.
            MenschManager.head.network.result = MenschManager.head.network.result.OrderBy(x => x.StandingPriority).ToList();
            for (int i = 0; i < count; i++)
            {
                int index = MenschManager.head.network.result[i].ChairNumber.Value;
                players.Add(MenschManager.head.players[index]);
            }
        }
    }

    /// <summary>
    /// Offline play just unloads the last scene. Online play asks the socket controller to leave
    /// the active room.
    /// </summary>
    public void Back_To_Selvoro()
    {
        if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Quit");
            SelvoroManager.Instance.SceneManage.UnloadLastScene();
        }
        else if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            var Presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.RoomId == SelvoroManager.Instance.gamesManager.ActiveRoom.Id && x.UserId == SelvoroManager.Instance.userData.user.Id).ToList().FirstOrDefault();
            SelvoroManager.Instance.socketController.ExitRoom(SelvoroManager.Instance.gamesManager.ActiveRoom);
        }
    }
}
