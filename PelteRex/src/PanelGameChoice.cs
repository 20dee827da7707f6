/*
 * Builds two lists of game entries from the server game list: GameMode 32 games go under the
 * online container and GameMode 2 games under the offline container. Each time the object is
 * enabled, it takes the games manager from the SelvoroManager singleton. It then loads games,
 * either from the list already held, when the file read reports success, or by awaiting the game
 * API. Each container is cleared before it is rebuilt, so re-enabling does not stack duplicates.
 * Collapse lets a header button hide or show its container by toggling the button's tag and the
 * container's scale.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UIKit;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PanelGameChoice : MonoBehaviour
{

    [SerializeField, Header("------------->  Panel Game Choice Setting")]
    private GameObject gamePrefab;
    [SerializeField] private Transform parentOfflineGame;
    [SerializeField] private Transform parentOnlineGame;
    [SerializeField] private Button BtnOnline;
    [SerializeField] private Button BtnOffline;

    private GamesManager _gamesManager;

    /// <summary>
    /// Runs on every enable, so the lists are refreshed each time the panel opens.
    /// </summary>
    private void OnEnable()
    {
        _gamesManager = SelvoroManager.Instance.gamesManager;
        LoadGame();
    }

    /// <summary>
    /// Only games with GameMode 2 are placed here; every other mode is ignored.
    /// </summary>
    private void CreateOfflineChild(List<Game>serverGames)
    {
        ClearParentChilds(parentOfflineGame);
        var offlineGame = serverGames.Where(x => x.GameMode == 2).ToList();
        for (var i = 0; i < offlineGame.Count; i++)
        {
           
            var game =  Instantiate(gamePrefab, parentOfflineGame,false);
            game.name = offlineGame[i].Name+" Offline";

            game.transform.SetParent(parentOfflineGame);

            // Reset so each copy sits at the container's own scale and origin, whatever transform
            // the prefab was saved with.
            game.transform.localScale = Vector3.one;
            game.transform.localPosition = Vector3.zero;

            var combatInfo = game.GetComponent<GameInfoPrefab>();
            // State 1 passes false to SetData and any other state passes true; a copy without
            // GameInfoPrefab is left unfilled.
            if (combatInfo != null)    
                if (offlineGame[i].State == 1)
                {
                    combatInfo.SetData(_gamesManager, offlineGame[i], false);
                }
                else
                {
                    combatInfo.SetData(_gamesManager, offlineGame[i], true);
                }
        }
    }

    private void CreateOnlineChild(List<Game>serverGames)
    {
        ClearParentChilds(parentOnlineGame);
        // Same flow as CreateOfflineChild but for GameMode 32; the object name joins the game name
        // and its mode, e.g. "Chess 32".
        var onlineGame= serverGames.Where(x => x.GameMode ==32).ToList();
        for (var i = 0; i < onlineGame.Count; i++)
        {
           
            var game =  Instantiate(gamePrefab, parentOnlineGame,false);
            game.name=string.Format("{0} {1}", onlineGame[i].Name, onlineGame[i].GameMode);

            game.transform.SetParent(parentOnlineGame);

            game.transform.localScale = Vector3.one;
            game.transform.localPosition = Vector3.zero;

            var combatInfo = game.GetComponent<GameInfoPrefab>();
            if (combatInfo != null)
                if (onlineGame[i].State == 1)
                {
                    combatInfo.SetData(_gamesManager, onlineGame[i], false);
                }
                else
                {
                    combatInfo.SetData(_gamesManager, onlineGame[i], true);
                }
        }
    }

    /// <summary>
    /// When the file read returns true, both lists are built from whatever ServerGames already
    /// holds, with no network call. Otherwise the API result replaces ServerGames, and the lists
    /// are built only when it is non-null.
    /// </summary>
    private async void LoadGame()
    {
        if (SelvoroManager.Instance.fileManagerController.GetGameFromFile())
        {
            CreateOnlineChild(_gamesManager.ServerGames);
            CreateOfflineChild(_gamesManager.ServerGames);
            return;
        }
        _gamesManager.ServerGames = await SelvoroManager.Instance.gameApi.GetAllGames();

        if (_gamesManager.ServerGames != null)
        {
            CreateOnlineChild(_gamesManager.ServerGames);
            CreateOfflineChild(_gamesManager.ServerGames);
        }
    }

    public void ClearParentChilds(Transform parent)
    {
        // Destroy is deferred to the end of the frame, so childCount stays constant during the
        // loop and every child is reached.
        for (var i = 0; i < parent.childCount; i++) Destroy(parent.GetChild(i).gameObject);
    }

    /// <summary>
    /// A button tagged "Collapse" hides its container by scaling it to zero and is retagged
    /// "Expand"; any other tag restores scale 1 and retags it "Collapse". The container is picked
    /// by the button's name, so a button with any other name only flips its tag and its first
    /// child.
    /// </summary>
    public void Collapse(Button button)
    {
        var btn = button.gameObject.transform.GetChild(0).transform;

        if (button.tag == "Collapse")
        {
            button.tag = "Expand";

            if (button.name == "BtnOnline")
            {
                parentOnlineGame.transform.localScale = new Vector3(0, 0, 0);
            }
            else if (button.name == "BtnOffline")
            {
                parentOfflineGame.transform.localScale = new Vector3(0, 0, 0);
            }
        }
        else
        {
            button.tag = "Collapse";

            if (button.name == "BtnOnline")
            {
                parentOnlineGame.transform.localScale = new Vector3(1, 1, 1);
            }
            else if (button.name == "BtnOffline")
            {
                parentOfflineGame.transform.localScale = new Vector3(1, 1, 1);
            }
        }

        // Turns the button's first child upside down; the next click turns it back.
        if (btn != null) btn.Rotate(180f, 0, 0);
    }
}
