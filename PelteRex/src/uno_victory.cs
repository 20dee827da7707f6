/*
 * Builds and shows the end-of-game ranking. ShowVictoryPanel hides turn indicators and player
 * highlights, fills the ranking panels in win order from the offline server or the online network,
 * and gives the owner's row its own sprite. It then pops the panel in, plays a win or lose sound
 * and removes the panels for absent seats. BackToSelvoro leaves the room when online and unloads
 * the last scene when offline.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class uno_victory : MonoBehaviour
{
    /// <summary>
    /// Expected to hold one panel for each of eight seats; ResizeBoard deletes the unused ones from
    /// the end.
    /// </summary>
    public List<uno_playerVictoryPanel> playersPanels = new List<uno_playerVictoryPanel>();//Will Set in Scene

    public RectTransform Victoryboard;
    public RectTransform VictoryPanelRect;
    public Sprite OwnerPlayerSprite;

    public Image BackgroundBlack;

    public bool UseAnalytic;

    private void Start()
    {
        BackgroundBlack.enabled = false;
    }

    public void ShowVictoryPanel()
    {
        uno_manager.head.YourTurnPanel.SetActive(false);
        uno_manager.head.StorageCardAnim.SetActive(false);

        foreach (var item in uno_manager.head.players)
        {
            item.Glow.SetActive(false);
            item.Board.SetActive(false);

        }
        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            // Offline the ranking holds positions in the players list, and the win sound plays
            // when position 0 is first.
            var playerswinsortting = uno_manager.head.server.PlayersWinSortting();

            // Both loops run to PlayersCount, so the ranking and playersPanels need at least that
            // many entries.
            for (int i = 0; i < uno_manager.head.PlayersCount; i++)
            {
                playersPanels[i].playername.text = uno_manager.head.players[playerswinsortting[i]].present.user.Name;
                playersPanels[i].profile.SetImageByUser(uno_manager.head.players[playerswinsortting[i]].present.user);

                if (uno_manager.head.players[playerswinsortting[i]].IsOwner)
                {
                    playersPanels[i].backscene.sprite = OwnerPlayerSprite;
                }
            }

            PanelIntro();

            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:End");

            if (playerswinsortting[0] == 0)
            {
                uno_manager.head.PlaySound(uno_manager.head.SoundWinGame);
            }
            else
            {
                uno_manager.head.PlaySound(uno_manager.head.SoundLoosGame);
            }
        }
        else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)
        {
            var playersIndexes = uno_manager.head.network.PlayersSortingByWin;

            for (int i = 0; i < uno_manager.head.PlayersCount; i++)
            {
                // Online the ranking holds player indexes matched through Find; a missing index
                // leaves that panel unfilled.
                var player = uno_manager.head.players.Find((p) => p.index == playersIndexes[i]);//both position with index

                if (player != null)
                {
                    playersPanels[i].playername.text = player.present.user.Name;
                    playersPanels[i].profile.SetImageByUser(player.present.user);

                    if (player.IsOwner)
                    {
                        playersPanels[i].backscene.sprite = OwnerPlayerSprite;
                    }
                }
            }

            PanelIntro();

            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:End");

            if (playersIndexes[0] == uno_manager.head.OwnerPlayer.index)
            {
                uno_manager.head.PlaySound(uno_manager.head.SoundWinGame);
            }
            else
            {
                uno_manager.head.PlaySound(uno_manager.head.SoundLoosGame);
            }
        }

        // Runs after the panels are filled, so only panels past the player count are removed.
        ResizeBoard(uno_manager.head.players.Count);
    }

    public void BackToSelvoro()
    {
        //if mode !local send leave room to selvoro server
        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)
        {
            SelvoroManager.Instance.socketController.ExitRoom(SelvoroManager.Instance.gamesManager.ActiveRoom);
        }
        else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Quit");
            SelvoroManager.Instance.SceneManage.UnloadLastScene();
        }
    }

    public void ResizeBoard(int playersCount)
    {
        // Turns the player count into the number of unused slots: with 4 players, 4 panels are
        // removed and the height drops by 4 * 161 = 644. A second call would shrink and remove
        // again, so it must run once.
        playersCount = 8 - playersCount;

        var TotalHigh = playersCount * 161f;

        Victoryboard.sizeDelta = new Vector2(Victoryboard.sizeDelta.x, Victoryboard.sizeDelta.y - TotalHigh);

        for (int i = 0; i < playersCount; i++)
        {
            // Destroy takes effect at the end of the frame, but the list entry is removed at once,
            // so the next Last() gets the previous panel.
            Destroy(playersPanels.Last().gameObject);
            playersPanels.Remove(playersPanels.Last());
        }
    }

    private void PanelIntro()
    {
        VictoryPanelRect.localScale = Vector3.zero;
        gameObject.SetActive(true);
        // BackgroundBlack turns on only in the completion callback, after the 0.5 second scale-in.
        VictoryPanelRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            BackgroundBlack.enabled = true;
        });
    }
}
