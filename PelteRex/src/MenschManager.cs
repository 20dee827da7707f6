/*
 * Runs a board game scene in which each player owns four pieces, in either an offline mode against
 * bots or an online mode. Awake collects and numbers the board cells and pieces, picks the mode
 * from the active game, fills the player panels through SetUi and starts the music. FixedUpdate
 * then keeps the turn timer bar current and slides the one piece stored in Nut_ForMove toward
 * Target. SetTurn moves play to the next player, gates the dice on whether that player is local,
 * and starts a delayed bot roll offline. The singleton head, Turn and the Mode flag are shared by
 * all of these steps.
 */
using System;
using DG.Tweening;
using System.Linq;
using RTLTMPro;
using SRF;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;

public class MenschManager : MonoBehaviour
{
    /// <summary>
    /// Static reference to the active manager, set in Awake when no earlier instance is stored.
    /// </summary>
    public static MenschManager head;
    public MenschLogic logic;
    public MenschNetwork network;
    public Present MyPresent;

    public GameMode Mode;
    
    /// <summary>
    /// Index into players of whoever may roll, kept in 0..players.Count-1 by SetTurn.
    /// </summary>
    public int Turn;
    
    public MenschDice Dice;
    
    [Header("_________________Panels_________________")]
    public MenschLoading LoadingPanel;
    public MenschTurnPanel TurnPanel;
    public MenschVictory VictoryPanel;
    public GameObject GamePanel;
    public GameObject BoardPanel;
    public GameObject BlockPanel;
    
    
    [Header("Sounds")]
    public AudioSource musicAudioSource;
    public AudioClip musicAudioClip;
    
    public AudioSource soundAudioSource;
    public AudioClip StartTurn,NutMove,NutWin,NutKill,DiceGet6,DiceClick,TimerEnd,LoosGame,WinGame;
    
    [Header("_________________Lists_________________")]
    public List<MenschCell> BoardCells = new List<MenschCell>();
    public List<MenschPlayer> players = new List<MenschPlayer>();
    public List<MenschNut> Nuts = new List<MenschNut>();
    
    [Space]
    public Slider TempTimer;
    
    public DateTime StartTime;
    public TimeSpan Time;

    public List<GameObject> PlayersUI_InGamePanel = new List<GameObject>();
    public List<ProfileImage> Player_0_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_1_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_2_Profile = new List<ProfileImage>();
    public List<ProfileImage> Player_3_Profile = new List<ProfileImage>();
    public List<RTLTextMeshPro> Player_0_UserName = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_1_UserName = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_2_UserName = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> Player_3_UserName = new List<RTLTextMeshPro>();
    
    /// <summary>
    /// Piece currently being animated. NutMovement acts only while both this and Target are set,
    /// and it clears both once the piece arrives.
    /// </summary>
    public MenschNut Nut_ForMove;
    public RectTransform Target;

    public float NutMoveSpeed = 30;
    /// <summary>
    /// Distance on each of x and y within which a moving piece counts as having reached Target.
    /// </summary>
    public float NutSpace = 0.03f;

    /// <summary>
    /// Pieces per player. SetPlayersNut uses it to work out how many pieces are in play.
    /// </summary>
    private int NutCount = 4;

    /// <summary>
    /// True when the local user's seat is not ready, so the dice and board stay blocked for them.
    /// </summary>
    public bool IsViewer;
    
    public enum GameMode
    {
        Online = 32,
        Offline = 2
    }

    private void Awake()
    {
        if (head != null)
        {
            Destroy(head);
        }
        else
        {
            head = this;
        }
        
        // Cells are numbered first, in the order GetComponentsInChildren returns them, so each
        // cell's index matches its place in BoardCells.
        GetCellsFromBoard();
        
        for (int i = 0; i < players.Count; i++)
        {
            Nuts.AddRange(players[i].Nuts);
        }

        // Each piece's Nutindex is its place in the flattened list: player 0's pieces come first,
        // then player 1's, and so on. GetAllNutsData and SetPlayersNut rely on this ordering.
        for (int i = 0; i < Nuts.Count; i++)
        {
            Nuts[i].Nutindex = i;
        }

        // Casts the active game's mode value onto the enum, so only 32 and 2 match a named member.
        Mode = (GameMode)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode.Value;
        
        if (Mode == GameMode.Offline)
        {
            // Offline logic is sized by the number of ready seats. The network component is not
            // needed offline and is removed.
            logic = new MenschLogic(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList().Count);
            Destroy(network);
        }
        
        SetUi();
        
        PlayMusic(musicAudioClip);
    }

    public void FixedUpdate()
    {
        TimerLineBar();
        NutMovement();
    }

    public void StartNutMove(MenschNut nut, RectTransform target)
    {
    }
    
    public void NutMovement()
    {
        if (Nut_ForMove != null && Target != null)
        {
            // Each fixed step covers the fraction deltaTime*NutMoveSpeed of the remaining
            // distance. With a 0.02 s step and speed 30, that is 0.6 of the gap, so the piece
            // eases in rather than moving at a constant speed.
            Nut_ForMove.trans.localPosition = Vector3.Lerp(Nut_ForMove.trans.localPosition, Target.localPosition,UnityEngine.Time.deltaTime * NutMoveSpeed);
            if (Nut_ForMove.trans.localPosition.x >= Target.localPosition.x - NutSpace &&
                Nut_ForMove.trans.localPosition.x <= Target.localPosition.x + NutSpace &&
                Nut_ForMove.trans.localPosition.y >= Target.localPosition.y - NutSpace &&
                Nut_ForMove.trans.localPosition.y <= Target.localPosition.y + NutSpace)
            {
                // On arrival the piece is parented to its own cell and centred there. Clearing
                // both fields ends the animation.
                Nut_ForMove.trans.SetParent(Nut_ForMove.My_Cell.trans);
                Nut_ForMove.trans.localPosition = Vector3.zero;
                Nut_ForMove = null;
                Target = null;
            }
        }
    }

    public void SetTurn(int DefultTurn = -1,float WaitForRestartDice = 0)
    {
        // -1 means advance normally. A 6 keeps the same player for another roll, and passing the
        // last seat wraps to 0. For example, with 4 players, Turn 3 and a roll of 4, Turn becomes
        // 4 and then 0.
        if (DefultTurn == -1)
        {
            if (Dice.DiceValue != 6)
            {
                Turn++;
            }
            if (Turn >= players.Count)
            {
                Turn = 0;
            }

        }
        else
        {
            Turn = DefultTurn;

        }

        // Online, only the seat matching the local chair number, and only for a non-viewer, gets
        // an unblocked dice. All other seats see the block panel.
        if (Mode == GameMode.Online)
        {
            if (Turn == MyPresent.ChairNumber && IsViewer == false)
            {
                BlockPanel.SetActive(false);
                Dice.DiceBlocker.SetActive(false);
                Dice.Dice_image.enabled = true;
            }
            else
            {
                Dice.Dice_image.enabled = false;
                BlockPanel.SetActive(true); 
            }
        }
        
        StartCoroutine(Dice.RestartDice(WaitForRestartDice));

        // Offline, seat 0 is the human player and every other seat is a bot, so the dice is
        // unlocked only on turn 0. The dice value is taken from the logic's roll.
        if (Mode == GameMode.Offline)
        {
            Dice.DiceValue = logic.Dice;
            if (Turn == 0)
            {
                BlockPanel.SetActive(false);
                Dice.DiceBlocker.SetActive(false);
                Dice.Dice_image.enabled = true;
            }
            else
            {
                Dice.Dice_image.enabled = false;
                BlockPanel.SetActive(true); 
                Dice.DiceBlocker.SetActive(true);
            }
            
        }
        // Victory is checked on every turn change. Offline bot turns then press the dice
        // automatically after a one-second delay.
        CheckWin();
        
        if(Mode == GameMode.Offline && Turn != 0)
            StartCoroutine(ClickDiceBot());
    }

    public void GetCellsFromBoard()
    {
        BoardCells.AddRange(BoardPanel.GetComponentsInChildren<MenschCell>());
        for (int i = 0; i < BoardCells.Count; i++)
        {
            BoardCells[i].index = i;
        }
    }

    /// <summary>
    /// Calls Victory once for each player whose pieces are all marked Win. A player with an empty
    /// piece list also passes this test.
    /// </summary>
    public void CheckWin()
    {
        for (int i = 0; i < players.Count; i++)
        {
            int temp = 0;
            for (int j = 0; j < players[i].Nuts.Count; j++)
            {
                if (players[i].Nuts[j].Win)
                {
                    temp++;
                }
            }

            if (temp == players[i].Nuts.Count)
            {
                VictoryPanel.Victory();
            }
        }
    }

    /// <summary>
    /// The slider is always stored, but only an online slider at 0 is initialised. Its end is
    /// network.StartTime plus the timer length in milliseconds, and its value is the time left. For
    /// example, a length of 15000 that started 5000 ms ago gives 10000.
    /// </summary>
    public void StartTimer(Slider timer)
    {
        TempTimer = timer;
        if (Mode == GameMode.Online && timer.value == 0)
        {
            SelvoroLog.Log("startTimer Player" + Turn);
            TempTimer.maxValue = network.TimerLengthTime;
            StartTime = network.StartTime;
            StartTime = StartTime.AddMilliseconds(network.TimerLengthTime);
            Time = StartTime.Subtract(Utility.GetUtcNow());
            TempTimer.value = (float)Time.TotalMilliseconds;
        }

    }
    
    /// <summary>
    /// Runs every fixed step, so TempTimer must already be assigned. Offline it drops by 0.003 per
    /// step, about 0.15 per second at a 0.02 s step. Online it is recomputed from the stored end
    /// time plus network.ExtraTime.
    /// </summary>
    public void TimerLineBar()
    {
        if (Mode == GameMode.Offline && TempTimer.value != 0)
        {
            TempTimer.value -= 0.003f;
        }
        else if(Mode == GameMode.Online)
        {
            if (TempTimer.value != 0)
            {
                Time = StartTime.Subtract(Utility.GetUtcNow());
                TempTimer.value = (float)(Time.TotalMilliseconds + network.ExtraTime);
            }
        }
    }
    
    /// <summary>
    /// Copies offline logic state onto the scene pieces by matching index, so the logic's piece
    /// order must match Nuts.
    /// </summary>
    public void GetAllNutsData()
    {
        if (Mode == GameMode.Offline)
        {
            List<MenschLogicNut_DataForSend> NutsData = logic.GetNutsData(logic.Nuts);
            for (int i = 0; i < Nuts.Count; i++)
            {
                Nuts[i].GetNutState(NutsData[i]);
            }
        }
    }

    public void SetUi()
    {
        if (Mode == GameMode.Online)
        {
            // Ready seats are ordered by chair number, so players[i] gets the i-th ready seat and
            // the i-th group of profile slots. First throws if the local user has no seat in the
            // room.
            List<Present> presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList();
            presents = presents.OrderBy(x => x.ChairNumber).ToList();
            MyPresent = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.user.Id == SelvoroManager.Instance.userData.user.Id).ToList().First();
            if (MyPresent.IsReady == false)
            {
                IsViewer = true;
                network.LoadGame = true;
                BlockPanel.SetActive(true);
                Dice.DiceBlocker.SetActive(true);
            }

            List<List<ProfileImage>> PlayerPro = new List<List<ProfileImage>>()
            {
                Player_0_Profile,
                Player_1_Profile,
                Player_2_Profile,
                Player_3_Profile,
            };
            
            List<List<RTLTextMeshPro>> PlayerUserName = new List<List<RTLTextMeshPro>>()
            {
                Player_0_UserName,
                Player_1_UserName,
                Player_2_UserName,
                Player_3_UserName,
            };

            for (int i = 0; i < presents.Count; i++)
            {
                players[i].MyPresent = presents[i];
            }
            for (int i = 0; i < presents.Count; i++)
            {
                for (int j = 0; j < PlayerPro[i].Count; j++)
                {
                    PlayerPro[i][j].SetImageByUser(presents[i].user);
                    PlayerUserName[i][j].text = presents[i].user.Name;
                }
            }
        }
        else if (Mode == GameMode.Offline)
        {
            // Offline, each seat has two profile slots and two name slots, flattened in pairs.
            // Slots 0 and 1 show the local user.
            List<Present> presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList();
            
            List<ProfileImage> PlayerPro = new List<ProfileImage>()
            {
                Player_0_Profile[0],
                Player_0_Profile[1],
                
                Player_1_Profile[0],
                Player_1_Profile[1],
                
                Player_2_Profile[0],
                Player_2_Profile[1],
                
                Player_3_Profile[0],
                Player_3_Profile[1],
            };
            
            List<RTLTextMeshPro> PlayerUserName = new List<RTLTextMeshPro>()
            {
                Player_0_UserName[0],
                Player_0_UserName[1],
                
                Player_1_UserName[0],
                Player_1_UserName[1],

                Player_2_UserName[0],
                Player_2_UserName[1],

                Player_3_UserName[0],
                Player_3_UserName[1],
            };
            
            
           
            PlayerPro[0].SetImageByUser(SelvoroManager.Instance.userData.user);
            PlayerPro[1].SetImageByUser(SelvoroManager.Instance.userData.user);
            PlayerUserName[0].text = SelvoroManager.Instance.userData.user.Name;
            PlayerUserName[1].text = SelvoroManager.Instance.userData.user.Name;
            // Bots are taken in room order, skipping the local user, and each fills the next pair
            // of slots starting at 2. For example, 3 ready seats give i = 2 and 4, which fill
            // slots 2–5 with two bots.
            List<Present> BotPresents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(P => P.user.Id != SelvoroManager.Instance.userData.user.Id).ToList();
            for (int i = 2; i < presents.Count * 2; i += 2)
            {
                PlayerPro[i].SetImageByUser(BotPresents[0].user);
                PlayerUserName[i].text = BotPresents[0].user.Name;
                PlayerPro[i+1].SetImageByUser(BotPresents[0].user);
                PlayerUserName[i+1].text = BotPresents[0].user.Name;
                
                BotPresents.Remove(BotPresents[0]);
            }

            // Every seat after 0 is driven by a bot offline.
            for (int i = 1; i < players.Count; i++)
            {
                players[i].Offline_Bot = true;
            }

            GetPlayersPresents();
        }
        // Runs in both modes, after the profiles have been filled.
        TurnPanel.ShutDownUselessProfiles();
    }
    
    public void SetPlayersNut()
    {
        List<Present> presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList();
        
        // Keeps only pieces whose Nutindex belongs to a ready seat. For example, 2 seats keep
        // indices 0–7.
        int PlayersNutsCount = NutCount * presents.Count;
        Nuts = Nuts.Where(nut => nut.Nutindex < PlayersNutsCount).ToList();
    }
    
    /// <summary>
    /// Uses the shared SoundManager when one exists. Otherwise it plays on the local source with a
    /// random pitch in 1±pitchVariation, which is 0.9–1.1 by default.
    /// </summary>
    public void PlaySound(AudioClip audioClip, float pitchVariation = 0.1f)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Play(audioClip, 1, pitchVariation);
        }
        else
        {
            soundAudioSource.pitch = (1f + UnityEngine.Random.Range(-pitchVariation, pitchVariation));
            soundAudioSource.PlayOneShot(audioClip);
        }
    }

    /// <summary>
    /// Falls back to looping the clip on the local music source when no SoundManager exists.
    /// </summary>
    public void PlayMusic(AudioClip audioClip)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBackgroundMusic(audioClip,1,true,true);
        }
        else
        {
            musicAudioSource.clip = audioClip;
            musicAudioSource.loop = true;
            musicAudioSource.Play();
        }
    }

    /// <summary>
    /// Gives a bot turn a one-second pause before its dice is clicked.
    /// </summary>
    public IEnumerator ClickDiceBot()
    {
        yield return new WaitForSeconds(1);

        Dice.ClickeDice();
    }
    
    /// <summary>
    /// Offline only: seats are assigned in plain room order, including seats that are not ready.
    /// This requires players to have at least as many entries as the room has seats.
    /// </summary>
    public void GetPlayersPresents()
    {
        if (Mode == GameMode.Offline)
        {
            MyPresent = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.user.Id == SelvoroManager.Instance.userData.user.Id).ToList().First();

            for (int i = 0; i < SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Count; i++)
            {
                players[i].MyPresent = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i];
            }
        }
    }
}
