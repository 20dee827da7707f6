/*
 * Central game controller reached through the static head field; cells, the reconnect code and the
 * loading screen all read and write its state. Awake reads the round count and offline or online
 * mode from the active game; offline, it builds a TikTokToeLogic, destroys the network component
 * and hides the timer. The board is cellsvalue, nine bytes indexed as in winModles. ChangeTurn
 * takes the turn from the offline logic or the network, starts the bot or the move timer, and
 * toggles the turn indicators. RestartRound clears cells and owned-cell lists, refreshes scores
 * and animates items home.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class TikTokToeManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and null before it; other classes reach the manager only through this
    /// field.
    /// </summary>
    public static TikTokToeManager head;

    public TikTokToeNetwork network;
     
    [Header("------------------Board-----------------------")]
    public List<TikTokToePlayer>                  Players;
    public TikTokToePlayer                        Myplayer;
    public TikTokToeLogic                         OfflineLogic;
    public TikTokToeVectory                       vectory;
    public TikTokToeStartTurn                     TurnPanel;
    public TikTokToeLogic.mode                    Turn = TikTokToeLogic.mode.none;
    public GameMode                               Mode = GameMode.Offline;
    public List<TikTokToeCell>                    cells = new List<TikTokToeCell>();
    /// <summary>
    /// One slot per cell index, holding a player value or the empty value; each TikTokToeCell
    /// writes its own slot.
    /// </summary>
    public List<byte>                             cellsvalue = new List<byte> { 2, 2, 2, 2, 2, 2, 2, 2, 2 };
    /// <summary>
    /// Index triples for the eight winning lines on a 3x3 board numbered 0 to 8 row by row: three
    /// rows, three columns, two diagonals.
    /// </summary>
    public List<List<byte>>                       winModles = new List<List<byte>>
    {
        new List<byte> { 0, 1, 2 },
        new List<byte> { 3, 4, 5 },
        new List<byte> { 6, 7, 8 },
        new List<byte> { 0, 3, 6 },
        new List<byte> { 1, 4, 7 },
        new List<byte> { 2, 5, 8 },
        new List<byte> { 0, 4, 8 },
        new List<byte> { 2, 4, 6 }
    };
    public GameObject                             TableBlocker;
    public GameObject                             VectoryPanel;
    public GameObject                             PanelBlocker;

    [Header("--------------------- TurnPanel --------------------")]
    public Text                                   YourTurn;
    public Image                                  Icon_O;
    public Image                                  Icon_X;
    public Image                                  Turn_O;
    public Image                                  Turn_X;
    public List<RectTransform>                    Win_Arrows = new List<RectTransform>();

    [Header("------------------PlayerProfileAndScores-----------------------")]
    public List<ProfileImage>                     PlayerProfile = new List<ProfileImage>();
    public List<ProfileImage>                     EnemyProfile = new List<ProfileImage>();
    public List<RTLTextMeshPro>                   PlayerNames = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro>                   EnemyNames = new List<RTLTextMeshPro>();
    public RTLTextMeshPro                         Round_To_Win_txt;   
    public RTLTextMeshPro                         PlayerScore_txt;
    public RTLTextMeshPro                         EnemyScore_txt;
    /// <summary>
    /// Replaced in Awake from the active room's round setting.
    /// </summary>
    public byte Round = 3;
 
    [Space]
    [Header("_____________Timer 00:00_____________")]
    public Slider                               Timer;
    public Image                                TimerColor;
    public DateTime                             StartMove;
    public TimeSpan                             Time;
    public Color                                MiddleColor;
    public Color                                FinishColor;
    /// <summary>
    /// In milliseconds; StartTimer overwrites it with network.TimeToPlay, and _ResetItems animates
    /// items only while it is above zero.
    /// </summary>
    public float                                MovementTime = 5222f;

    [Space]
    [Header("_____________viewer_Client_____________")]
    public bool                                 ClientViewer;
    public Present                              mypresent ;
    
    [Space]
    [Header("_____________Sounds_____________")]
    public AudioSource                          musicAudioSource ;
    public AudioClip                            musicAudioClip    ;
    public AudioSource                          soundAudioSource  ;
    public AudioClip                            player_Starter    ;
    public AudioClip                            Cell_Click        ;
    public AudioClip                            Win_Round         ;
    public AudioClip                            Win               ;
    public AudioClip                            Loos              ;
    

    private void Awake()
    {
        // The condition reduces to head != this, so the most recently awakened manager takes over
        // head.
        if (head != this || head == null)
        {
            head = this;
        }

        Round = (byte)SelvoroManager.Instance.gamesManager.ActiveRoom.GameRound.Value;
        // Cast from the game's stored number; only 2 and 32 have named GameMode values.
        Mode = (GameMode)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode.Value;
        Round_To_Win_txt.text = SelvoroManager.Instance.gamesManager.ActiveRoom.GameRound.ToString();
        if (Mode == GameMode.Offline)
        {
            OfflineLogic = new TikTokToeLogic(Round);
            // Offline code paths in this class never touch network after this, and the timer stays
            // hidden.
            Destroy(network);
            Timer.gameObject.SetActive(false);
            Myplayer = Players[0];
        }

        fillPlayersData();
        PlayMusic(musicAudioClip);
    }

    private void FixedUpdate()
    {
        if (Mode == GameMode.Online)
        {
            if (Timer.value > 0)
            {
                // Remaining time is the deadline StartMove minus the current UTC time; once the
                // slider value reaches zero, the check above stops updates until StartTimer
                // refills it.
                Time =  StartMove.Subtract(Utility.GetUtcNow());
                Timer.value = (float)(Time.TotalMilliseconds +network.ExtraTime);
                // Lerp goes from FinishColor at an empty slider to MiddleColor at a full one; half
                // the time left gives the midpoint of the two colors.
                TimerColor.color =  Color.Lerp(FinishColor, MiddleColor, (float)Timer.value / Timer.maxValue);
            }
        }
    }

    /// <summary>
    /// Deadline example: StartTime T and TimeToPlay 10000 give StartMove T + 10 s, so the slider
    /// counts from 10000 toward 0, shifted by network.ExtraTime.
    /// </summary>
    public void StartTimer()
    {
        Timer.gameObject.SetActive(true);
        Timer.maxValue = network.TimeToPlay;
        Timer.value = network.TimeToPlay;
        MovementTime = Timer.maxValue;
        StartMove = network.StartTime;
        StartMove = StartMove.AddMilliseconds(MovementTime);
        TimerColor.color = MiddleColor;
    }

    /// <summary>
    /// Online results leave the turn alone here.
    /// </summary>
    public void GetResult()
    {
        if (Mode == GameMode.Offline)
        {
            ChangeTurn();
        }
    }

    public void fillPlayersData()
    {
        if (Mode == GameMode.Offline)
        {
            Players[0].ChairNumber = OfflineLogic.Players[0].ChairNumber;
            Players[0].playermode = OfflineLogic.Players[0].playermode;
            Players[1].ChairNumber = OfflineLogic.Players[1].ChairNumber;
            Players[1].playermode = OfflineLogic.Players[1].playermode;
            SetPlayersData();
        }
        else if (Mode == GameMode.Online)
        {
            // SitPlayers reorders Players by chair number first, so the O and X assignment below
            // gives O to the lower chair.
            SitPlayers();
            SetPlayersData();
            Players[0].playermode = TikTokToeLogic.mode.O;
            Players[1].playermode = TikTokToeLogic.mode.X;
        }
    }

    public void RestartRound()
    {
        // Runs as a coroutine across frames, so items are still returning while cells and scores
        // reset below.
        StartCoroutine(_ResetItems(0.05f));
        if (Mode == GameMode.Offline)
        {
            foreach (TikTokToeCell item in cells)
            {
                item.RestartCell();
            }
            
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game" + ":Offline" + ":Round");
            Players[0].Score = OfflineLogic.Players[0].Score;
            Players[1].Score = OfflineLogic.Players[1].Score;

            Players[0].playerCell.Clear();
            Players[1].playerCell.Clear();
            // A new list replaces the old one after RestartCell has already written none into the
            // old list's slots.
            cellsvalue = new List<byte> {
                (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none,
                (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none,
                (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none
            };
            SetScores();

            VectoryPanel.SetActive(false);
        }
        else if (Mode == GameMode.Online)
        {
            foreach (TikTokToeCell item in cells)
            {
                item.RestartCell();
            }
            
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game" + ":Online" + ":Round");
            Players[0].Score = network.Player_1_Score;
            Players[1].Score = network.Player_2_Score;

            Players[0].playerCell.Clear();
            Players[1].playerCell.Clear();
            cellsvalue = new List<byte>
            {
                (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none,
                (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none,
                (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none, (byte)TikTokToeLogic.mode.none
            };
          
            SetScores();
            VectoryPanel.SetActive(false);
        }

        for (byte i = 0; i < 3; i++)
        {
            Players[0].Down_Panel[i].enabled = true;
            Players[1].Down_Panel[i].enabled = true;
        }
    }

    /// <summary>
    /// Offline only; online the coroutine ends at once. When the logic reports a finished round, it
    /// shows the winning arrow, stops the bot, blocks the table and opens the victory panel. After
    /// one second, if the whole game is not over, the round restarts and the bot is re-enabled a
    /// second later.
    /// </summary>
    public IEnumerator CheckWinGame()
    {
        if(Mode == GameMode.Offline)
        {
            if (OfflineLogic.FinishMatch != (byte)TikTokToeLogic.mode.none)
            {
                StartCoroutine(SetWinArrow(OfflineLogic.PassRoundArrow,1));
                Players[1].BotPower = false;
                TableBlocker.SetActive(true);
                vectory.EndGameState(OfflineLogic.FinishMatch);
                VectoryPanel.SetActive(true);
                yield return new WaitForSeconds(1);
                // When FinishGame is set, the victory panel and table blocker stay up and no
                // restart follows.
                if (OfflineLogic.FinishGame == (byte)TikTokToeLogic.mode.none)
                {
                    
                Win_Arrows[OfflineLogic.Win_Arrow].gameObject.SetActive(false);
                TableBlocker.SetActive(false);
                RestartRound();
                yield return new WaitForSeconds(1);
                Players[1].BotPower = true;
                }
            }
            // Runs whether or not the round finished, so the next turn always starts.
            ChangeTurn();
        }
    }

    /// <summary>
    /// Pops the arrow in from zero scale with an elastic tween and hides it again after WaitTime
    /// seconds.
    /// </summary>
    public IEnumerator SetWinArrow(int index,float WaitTime = 1)
    {
        Win_Arrows[index].localScale = Vector3.zero;
        Win_Arrows[index].gameObject.SetActive(true);
        
        Win_Arrows[index].DOScale(Vector3.one, 0.6f).SetEase(Ease.OutElastic);
        yield return new WaitForSeconds(WaitTime);
        Win_Arrows[index].gameObject.SetActive(false);
    } 
    
    public void ChangeTurn()
    {
        if (Mode == GameMode.Offline)
        {
            Turn = OfflineLogic.Turn;
            // Turn doubles as the Players index, so the current side's PlayBot coroutine is
            // started.
            StartCoroutine(Players[(byte)Turn].PlayBot());
        }
        else if (Mode == GameMode.Online)
        {
            // The server's turn number is cast straight to the mode enum, so it must use the same
            // O and X values.
            Turn = (TikTokToeLogic.mode)network.turn;
            StartTimer();
        }

        if ((byte)Turn == (byte)TikTokToeLogic.mode.O)
        {
            Turn_O.enabled = true;
            Turn_X.enabled = false;
        }
        else  if (Turn == TikTokToeLogic.mode.X)
        {
            Turn_O.enabled = false;
            Turn_X.enabled = true;
        }

        // For the other side's turn the slider is zeroed right after StartTimer filled it, so
        // FixedUpdate counts down only on the local player's turn.
        if (Myplayer.playermode == Turn)
        {
            YourTurn.enabled = true;
        }
        else
        {
            Timer.value = 0;
            YourTurn.enabled = false;
        }
        
    }

    public void SetScores()
    {
        if (Mode == GameMode.Offline)
        {
            Round_To_Win_txt.text = Round.ToString();
            PlayerScore_txt.text = OfflineLogic.Players[0].Score.ToString();
            EnemyScore_txt.text = OfflineLogic.Players[1].Score.ToString();
        }
        else if (Mode == GameMode.Online)
        {
            Round_To_Win_txt.text = Round.ToString();
            PlayerScore_txt.text = network.Player_1_Score.ToString();
            EnemyScore_txt.text = network.Player_2_Score.ToString();
        }
    }
    
     public void SetPlayersData()
    {
        if (Mode == GameMode.Offline)
        {
            for(byte i=0;i<PlayerProfile.Count;i++)
            {
                PlayerProfile[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[0].user);
                EnemyProfile[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[1].user);
                PlayerNames[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[0].user.Name;
                EnemyNames[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[1].user.Name;
            }
        }
        else if(Mode == GameMode.Online)
        {
            for(byte i=0;i<PlayerProfile.Count;i++)
            {
                PlayerProfile[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[0].user);
                EnemyProfile[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[1].user);
                PlayerNames[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[0].user.Name;
                EnemyNames[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[1].user.Name;
            }
        }
    }

    public void PlaySound(AudioClip audioClip, float pitchVariation = 0.10f)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Play(audioClip,1,pitchVariation);
            return;
        }
        
        // Pitch is drawn from 1 ± pitchVariation; the default 0.10 gives a value between 0.9 and
        // 1.1.
        soundAudioSource.pitch = 1 + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
        soundAudioSource.PlayOneShot(audioClip);
    }

    public void PlayMusic(AudioClip audioClip)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBackgroundMusic(audioClip ,1,true,true);
            return;
        }
        
        // The local source is used only when no SoundManager exists, and it loops.
        musicAudioSource.clip = audioClip;
        musicAudioSource.loop = true;
        musicAudioSource.Play();
    }
    
    /// <summary>
    /// Sorts the room's Presents by chair and writes the sorted list back, so Presents[0] and
    /// Players[0] both refer to the lowest chair, which SetPlayersData relies on.
    /// </summary>
    private void SitPlayers() //Put Players ChairNumber and ID
    {
        var List = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.OrderBy(p => p.ChairNumber).ToList();
        SelvoroManager.Instance.gamesManager.ActiveRoom.Presents = List;

        Players[0].id = List[0].user.Id;
        Players[0].ChairNumber = List[0].ChairNumber.Value;
        Players[1].id = List[1].user.Id;
        Players[1].ChairNumber = List[1].ChairNumber.Value;
        Players=Players.OrderBy(x=>x.ChairNumber).ToList();
        // First throws when the local user has no entry in the room's Presents.
        mypresent =
            SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.user.Id == SelvoroManager.Instance.userData.user.Id).ToList().First();



        // A present with no IsReady value, or one not ready, becomes a viewer: the panel blocker
        // covers the board and Myplayer falls back to Players[0].
        if (mypresent.IsReady.HasValue)
        {
            ClientViewer = !mypresent.IsReady.Value;
        }
        else
        {
            ClientViewer = true;
        }
        PanelBlocker.SetActive(ClientViewer);
        
        network.GetAllGameData(ClientViewer,mypresent);
        if (!ClientViewer)
        {
            // Players already holds ids from the sorted presents, so this finds the local user's
            // slot.
            Myplayer  = Players.Where(x => x.id == SelvoroManager.Instance.userData.user.Id).ToList().First();
        }
        else
        {
            Myplayer = Players[0];
        }

    }
        
        /// <summary>
        /// Each player's step is followed by a waitTime pause, so three items at 0.05 s take about
        /// 0.3 s to start, while each moveTime tween runs on in parallel.
        /// </summary>
        public IEnumerator _ResetItems(float waitTime = 0, float moveTime = 0.4f)
        {
            for(int i=0;i<Players[0].items.Count;i++)
            {
                Players[0].items[i].RectTrans.SetParent(Players[0].StartItemsParent);
                Players[0].items[i].ReadyForMovement = true;
                if (MovementTime > 0)
                {
                    Players[0].items[i].RectTrans.DOAnchorPos(Vector2.zero, moveTime).SetEase(Ease.InBack);
                }
                else
                {
                    Players[0].items[i].RectTrans.localPosition = Vector3.zero;
                }
                yield return new WaitForSeconds(waitTime);
             
                Players[1].items[i].RectTrans.SetParent(Players[1].StartItemsParent);
                Players[1].items[i].ReadyForMovement = true;
                if (MovementTime > 0)
                {
                    Players[1].items[i].RectTrans.DOAnchorPos(Vector2.zero, moveTime).SetEase(Ease.InBack);
                }
                else
                {
                    Players[1].items[i].RectTrans.localPosition = Vector3.zero;
                }
                
                yield return new WaitForSeconds(waitTime);
            }
        }

    /// <summary>
    /// Explicit byte values, because Awake casts the game's stored mode number into this enum.
    /// </summary>
    public enum GameMode : byte
    {
        Offline = 2,
        Online = 32
    }
}
