/*
 * Sets up and drives a snakes-and-ladders board scene. On Awake it numbers the board cells, spawns
 * one pawn per ready present and reads the game mode; offline, it also builds the local logic and
 * removes the network component. It then links cells to the logic's jump targets, fills the seat
 * profiles and starts the music. The static Head gives other components the live instance; the
 * network handler writes turn and calls ChangeTurn, which moves the dice controls and glows
 * between the local player and everyone else. Sound calls go through SoundManager when one exists,
 * otherwise through the local audio sources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SnakeAndLaddersManager : MonoBehaviour {
    /// <summary>
    /// Scene-wide instance reached by other components, such as SnakeAndLaddersNetwork, to set turn
    /// and call ChangeTurn.
    /// </summary>
    public static SnakeAndLaddersManager Head;
    public SnakeAndLaddersLogic server;
    public SnakeAndLaddersNetwork network;


    [Space]
    [Header("Panels")]
    public SnakeAndLaddersVictory Victory_panel;
    public SnakeAndLaddersTurnPanel turn_panel;
    public SnakeAndLaddersDice Dice;
    public RectTransform game_panel;
    public RectTransform Board;
    public GameObject Player;
    /// <summary>
    /// Seat index of the player whose turn it is; it indexes players, ProfilesGlow and PlayersColor
    /// alike.
    /// </summary>
    public int turn;


    [Space]
    [Header("Sounds")]
    public AudioSource musicAudioSource;
    public AudioClip musicAudioClip;
    public AudioSource soundAudioSource;
    public AudioClip Dice_Click;
    public AudioClip Dice_Get_6;
    public AudioClip player_Starter;
    public AudioClip player_Move;
    public AudioClip Ladder;
    public AudioClip Snake;
    public AudioClip EndTimer;
    public AudioClip Win;
    public AudioClip Loos;


    [Space]
    [Header("Lists")]
    public List<SnakeAndLaddersPlayer> players = new List<SnakeAndLaddersPlayer>();
    public List<RectTransform> players_start_position = new List<RectTransform>();
    public List<SnakeAndLaddersCell> cells = new List<SnakeAndLaddersCell>();
    public List<Vector3> Cells_Positions = new List<Vector3>();
    public List<User> playersUser = new List<User>();
    public List<Color> PlayersColor = new List<Color>();
    public List<Image> ProfilesGlow = new List<Image>();


    [Header("Profiles_And_Names")]
    public List<GameObject> playersProf = new List<GameObject>();
    public List<ProfileImage> Player_0_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_1_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_2_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_3_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_4_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_5_Profile = new List<ProfileImage>();
    public List<RTLTextMeshPro> Player_0_Name = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_1_Name = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_2_Name = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_3_Name = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_4_Name = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_5_Name = new List<RTLTextMeshPro>();


    [Space]
    [Header("MyPlayerData")]
    public Present MyPresent;
    /// <summary>
    /// Set in SetUi when the local user's present is not ready; such a user owns no pawn.
    /// </summary>
    public bool IsViewer;
    public bool NutMoving;


    public GameMode Mode = GameMode.Offline;


    /// <summary>
    /// The numeric values must match what ActiveGame.GameMode.Value holds, since Awake casts that
    /// value straight to this enum; any other value matches neither branch of ChangeTurn.
    /// </summary>
    public enum GameMode {
        Offline = 2,
        Online = 32
    }

    private void Awake() {


        if (Head != null) {
            Destroy(Head);
        } else {
            Head = this;
        }
        SetcellsData();
        // This runs before Mode is read from the active game, so the Bot flags set in
        // CreatePlayers use Mode as it stands at this point.
        CreatePlayers();


        Mode = (GameMode)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode.Value;
        if (Mode == GameMode.Offline) {
            // The offline logic is sized by the ready presents, as the pawns are.
            server = new SnakeAndLaddersLogic(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Count(present => present.IsReady == true));
            Destroy(network);
        }


        // Needs server, so it must run after the offline logic is built above; online it does
        // nothing.
        SetCellsNextCell();
        SetUi();
        PlayMusic(musicAudioClip);
    }


    private void Start() {

    }

    public void SetCellsNextCell() {
        if (Mode == GameMode.Offline) {
            // View cells and logic cells are matched by position, so both lists must hold the same
            // cells in the same order.
            for (byte i = 0; i < cells.Count; i++) {
                if (server.cells[i].nextcell != null) {
                    cells[i].NextCellToMove = cells[server.cells[i].nextcell.index];
                    SelvoroLog.Log(i + "=>" + server.cells[i].nextcell.index);
                }
            }
        }
    }
    
    public void CreatePlayers() {
        int player_count = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(present => present.IsReady == true).Count();


        // Pawn i is parented to players_start_position[i] and coloured with PlayersColor[i], so
        // both lists need at least as many entries as there are ready presents.
        for (int i = 0; i < player_count; i++) {
            SnakeAndLaddersPlayer player = Instantiate(Player).GetComponent<SnakeAndLaddersPlayer>();
            players.Add(player);


            player.index = ( i);
            player.trans.parent = players_start_position[i];
            player.trans.localPosition = Vector3.zero;
            
            player.MyCell = cells[0];
            player.image.color = PlayersColor[i];
            player.Glow.color = PlayersColor[i];
            // Offline, only seat 0 is the human; every other pawn is driven as a bot.
            if (Mode == GameMode.Offline && player.index != 0) {
                player.Bot = true;
            } else {
                player.Bot = false;
            }
        }
    }

    public void SetcellsData() {
        for (int i = 0; i < cells.Count; i++) {
            cells[i].Cellindex = i;
        }
    }

    /// <summary>
    /// Offline, turn is not changed here, so the glow switched off first is the one switched on
    /// again at the end.
    /// </summary>
    public void ChangeTurn() {
        if (Mode == GameMode.Offline) {
            ProfilesGlow[turn].enabled = false;
            // Seat 0 gets the live shared dice; for other seats that dice is blocked and greyed,
            // and the seat's own dice icon is shown instead.
            if (turn == 0) {
                Dice.Glow.GetComponent<Image>().color = PlayersColor[turn];
                Dice.turn_text.SetActive(true);
                Dice.Blocker.SetActive(false);
                Dice.Black_Background.SetActive(true);
                Dice.Glow.SetActive(true);
                Dice.Dice_Image.color = Color.white;
            } else {
                players[turn].DiceIcon.sprite = Dice.Icons[0];
                players[turn].PlayerDicePanelActivity(true);
                Dice.turn_text.SetActive(false);
                Dice.Blocker.SetActive(true);
                Dice.Black_Background.SetActive(false);
                Dice.Glow.SetActive(false);
                Dice.Dice_Image.color = Color.darkGray;
            }
            Dice.Dice_Image.sprite = Dice.Icons[0];
            Dice.Timer.color = PlayersColor[turn];
            // Started for every offline turn, but botMove only rolls when the pawn is a bot.
            StartCoroutine(botMove(players[turn].Bot));
            ProfilesGlow[turn].enabled = true;
        }


        if (Mode == GameMode.Online) {
            // The previous seat's glows are cleared before turn is replaced with the chair number
            // the server sent.
            ProfilesGlow[turn].enabled = false;
            players[turn].Glow.enabled = false;
            turn = network.Turn;
            players[turn].Glow.enabled = true;
            Dice.Dice_Image.sprite = Dice.Icons[0];
            Dice.Timer.color = PlayersColor[turn];
            // Only the local user's chair gets the live dice; every other seat sees it blocked.
            if (turn == MyPresent.ChairNumber ) {
                
                Dice.Glow.GetComponent<Image>().color = PlayersColor[turn];
                Dice.turn_text.SetActive(true);
                Dice.Blocker.SetActive(false);
                Dice.Black_Background.SetActive(true);
                Dice.Glow.SetActive(true);
                Dice.Dice_Image.color = Color.white;
            } else {
                players[turn].DiceIcon.sprite = Dice.Icons[0];
                players[turn].PlayerDicePanelActivity(true);
                Dice.turn_text.SetActive(false);
                Dice.Blocker.SetActive(true);
                Dice.Black_Background.SetActive(false);
                Dice.Glow.SetActive(false);
                Dice.Dice_Image.color = Color.darkGray;
            }
            ProfilesGlow[turn].enabled = true;
        }
    }


    public void SetUi() {
        List<Present> presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList();
        // remove extra players first
        while (players.Count > presents.Count) {
            GameObject toDestroy = players.Last().gameObject;
            players.Remove(players.Last());
            Destroy(toDestroy);
        }
        // First throws when no present belongs to the signed-in user, so the local user must be in
        // the room's presents.
        MyPresent = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(present => present.user.Id == SelvoroManager.Instance.userData.user.Id).First();
        // ChairNumber indexes players directly, so chairs are expected to run 0..ready count - 1; a
        // viewer, not ready, owns no pawn.
        if (MyPresent.IsReady == true) {
            players[(int)MyPresent.ChairNumber].IsOwner = true;
        }
        List<List<ProfileImage>> images;
        List<List<RTLTextMeshPro>> names;

        if (MyPresent.IsReady == false) {
            IsViewer = true;
        }

        images = new List<List<ProfileImage>>() { Player_0_Profile, Player_1_Profile ,Player_2_Profile, Player_3_Profile, Player_4_Profile, Player_5_Profile };
        names = new List<List<RTLTextMeshPro>>() { Player_0_Name, Player_1_Name ,Player_2_Name, Player_3_Name, Player_4_Name, Player_5_Name };
        // The room's present list is replaced with a copy sorted by chair. The loop below then
        // takes present i from this full list, ready or not, for pawn i.
        SelvoroManager.Instance.gamesManager.ActiveRoom.Presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.OrderBy(x => x.ChairNumber).ToList();
        for (int i = 0; i < players.Count; i++) {
            playersUser.Add(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i].user);
            players[i].user = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i].user;
            // Each seat may show its picture and name in several places, and all of them are
            // filled.
            for (int j = 0; j < images[i].Count; j++) {
                images[i][j].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i].user);
                names[i][j].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i].user.Name;
            }
        }

        // Six profile slots exist; those past the number of pawns are destroyed, so with 4 pawns
        // slots 4 and 5 go.
        for (int i = 0; i < 6; i++) {
            if (i > players.Count - 1) {
                Destroy(playersProf[i]);


            }
        }

        BindSeatStickerChairs();
    }

    /// <summary>
    /// Chair index = trailing number in seat object name (e.g. Emoji_05 → 4).
    /// </summary>
    private void BindSeatStickerChairs()
    {
        // Inactive objects are included so that seats hidden at this moment are bound too.
        // Disabled components are skipped, and names without a valid seat number keep their
        // current MyPlayerIndex.
        var all = FindObjectsByType<StickerMessage>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var sticker in all)
        {
            if (sticker == null || !sticker.enabled)
            {
                continue;
            }
            int chair = ChairFromSeatLabel(sticker.gameObject.name);
            if (chair >= 0)
            {
                sticker.MyPlayerIndex = chair;
            }
        }
    }

    /// <summary>
    /// Returns a zero-based chair or -1: "Seat_3" gives 2; "Seat_" (underscore last), "Seat_0",
    /// "Seat_x" and names with no underscore all give -1.
    /// </summary>
    private static int ChairFromSeatLabel(string objectName)
    {
        if (string.IsNullOrEmpty(objectName))
        {
            return -1;
        }
        int lastUnderscore = objectName.LastIndexOf('_');
        if (lastUnderscore < 0 || lastUnderscore >= objectName.Length - 1)
        {
            return -1;
        }
        string suffix = objectName.Substring(lastUnderscore + 1).Trim();
        // Seat numbers in names start at 1, so zero and negative values are rejected before the
        // shift to a zero-based chair.
        if (!int.TryParse(suffix, out int seat1Based) || seat1Based <= 0)
        {
            return -1;
        }
        return seat1Based - 1;
    }



    public void FinishGame() {
        Victory_panel.gameObject.SetActive(true);
        Victory_panel.EndGame();
    }

    public void PlaySound(AudioClip audioClip, float pitchVariation = 0.1f) {
        if (SoundManager.Instance != null) {
            SoundManager.Instance.Play(audioClip, 1f, pitchVariation);
        } else {
            // The random pitch falls in 1 ± pitchVariation, for example 0.9 to 1.1 with the
            // default 0.1. It stays on the source after the clip is played.
            soundAudioSource.pitch = 1 + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
            soundAudioSource.PlayOneShot(audioClip);
        }
    }

    public void PlayMusic(AudioClip audioClip) {
        if (SoundManager.Instance != null) {
            SoundManager.Instance.PlayBackgroundMusic(audioClip, 1f, true, true);
        } else {
            musicAudioSource.clip = audioClip;
            musicAudioSource.loop = true;
            musicAudioSource.Play();
        }
    }

    /// <summary>
    /// Offline, a game that opens on a bot's seat needs this kick-off; seat 0 waits for the human
    /// to roll.
    /// </summary>
    public void StartPlay() {
        if (Mode == GameMode.Offline) {
            if (turn != 0) {
                StartCoroutine(botMove(players[ turn].Bot));
            }
        }
    }

    /// <summary>
    /// Rolls by starting the dice animation, then waits 0.3 seconds. It does nothing when move is
    /// false or the offline logic reports the game finished.
    /// </summary>
    public IEnumerator botMove(bool move) {
        if (move && !server.finishGame) {
            SelvoroLog.Log("BotMove" + turn);
            Dice.StartDiceAnimation();
            yield return new WaitForSeconds(.3f);
        }
    }
}
