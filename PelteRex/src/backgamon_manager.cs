/*
 * Runs one two-player backgamon board in Unity, either offline against a bot backed by a local
 * BackgamonLogic server or online fed by backgamon_network. Start reads the mode, round count and
 * local Present from the active room, then fills player data, re-indexes the lines (flipping the
 * board for an online chair-1 player) and creates the nuts, in that order. SetTurn hands control
 * between players, toggling dice buttons and the block panel and calling PlayBot. A move tweens in
 * MoveNut and finishes in OnMoveComplete, which either re-lights lines for the selected dice or
 * ends dice use. CheckEndGame and ResetGame compare scores with MaximomRound and either show
 * victory or rebuild the board; turn, the line lists, _selected_nut, _target_position and
 * Nut_Movementing are shared across all of these.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class backgamon_manager : MonoBehaviour
{
	/// <summary>
	/// Static handle other scripts use to reach this manager; Start assigns it only when it is
	/// still null, and SetTurn reads DiceManager through it.
	/// </summary>
	public static backgamon_manager head;
    /// <summary>
    /// Destroyed by Start in offline games, so its members are read only on the online paths of
    /// SetTurn, ResetGame and GetPlayersStates.
    /// </summary>
    public backgamon_network network;
    public Present MyPresent;
    [Space(5), Header("Panels")]
    public backgamon_dicemanager DiceManager;
    public backgamon_loading panel_loading;
    public backgamon_StartTurn panel_turn;
    public backgamon_victory panel_victory;
    public backgamon_Reset panel_reset;
    public backgamon_Douve panel_douve;
    public GameObject Panel_game;
    public RectTransform Board_Parent;
    public GameObject panel_Block;
    public RTLTextMeshPro Round_text;
    public backgamon_NutCreator Factor;
    public backgamon_dice dice;
    /// <summary>
    /// Index of the player to move, 0 or 1; it indexes players and PlayersGlows, and online it is
    /// compared with the local chair number.
    /// </summary>
    public int turn = 0;
    public int Round = 0;
    /// <summary>
    /// Counts showings of the dice-click hint; the hint appears while the count is at most 2, so at
    /// most three times for this manager.
    /// </summary>
    public int showclickLimit = 0;
    public bool FinishGame = false;
    /// <summary>
    /// Set in Start for an online room member who is not seated, which keeps the block panel on.
    /// </summary>
    public bool Veiwer = false;

    [Header("Dices Values")]
    public int dice_0 = -1;
    public int dice_1 = -1;

    [Header("Lists ")]
    public List<backgamon_player> players= new List<backgamon_player>();
    public List<backgamon_nut> nuts= new List<backgamon_nut>();
    public List<backgamon_line> lines= new List<backgamon_line>();
    /// <summary>
    /// One entry per color; KillNut finds a die line by line_Mode but also indexes Die_lines by
    /// player index, so entry i must be players[i].DeadLine.
    /// </summary>
    public List<backgamon_line> Die_lines= new List<backgamon_line>();
    public List<backgamon_line> Win_lines= new List<backgamon_line>();
    public List<GameObject> PlayersGlows= new List<GameObject>();
    [Header("for nut Move To Some Transform")]
    public BackgamonLogic server;
    /// <summary>
    /// Nut and destination that MoveNut tweens and OnMoveComplete finishes; both are set back to
    /// null once the move completes.
    /// </summary>
    public backgamon_nut _selected_nut;
    public RectTransform _target_position;
    /// <summary>
    /// Set by KillNut; OnMoveComplete clears it unless the nut's line ends with two nuts of
    /// different modes.
    /// </summary>
    public bool Nut_Movementing;
    
    [Header("Values")]
    public Mode GameMode = Mode.Offline;

    public int MaximomRound = 1;
    public float TimeToFinishMoveNut = 0.2f;

    [Header("Sounds")]
    public AudioSource musicAudioSource;
    public AudioClip musicAudioClip;
    public AudioSource soundAudioSource;
    public AudioClip dice_sound;
    public AudioClip movenut_sound;
    public AudioClip BackHome_sound;
    public AudioClip Killnut_sound;
    public AudioClip JoftTass_sound;
    public AudioClip Nochoice_sound;
    public AudioClip Undo_sound;
    public AudioClip StarterPlayer_sound;
    public AudioClip Win_sound;
    public AudioClip Loos_sound;

    /// <summary>
    /// Cast straight from the room's GameMode number in Start, so these values must match what the
    /// room stores.
    /// </summary>
    public enum Mode
    {
        Offline = 2,
        Online = 32
    }
    /// <summary>
    /// Cast from the integer player states of the offline server or the network in
    /// GetPlayersStates, so the numbers must match those sources.
    /// </summary>
    public enum NutState
    {
        InBoard = 0,
        Dead = -1,
        Win = 1
    }

    /// <summary>
    /// white and black equal player indexes: nuts are split by comparing (int)Mode with
    /// players[i].index, and ResizeLinesScale compares (int)line_Mode with turn; none (-1) matches
    /// no player.
    /// </summary>
    public enum Nutmode
    {
        white = 0,
        black = 1,
        none = -1
    }

    /// <summary>
    /// Room settings are read first because every later step branches on GameMode; SetPlayersData
    /// must run before SetLinesIndex, which for chair 1 overwrites the WinLine, DeadLine and
    /// Vectory_line it assigned, and nuts are created last on the final line order.
    /// </summary>
    void Start()
    {
        if (head!= null )
		{
			Destroy(head);
		} else {
			head = this;
		}

        GameMode = (Mode)SelvoroManager.Instance.gamesManager.ActiveRoom.GameMode.Value;

        MaximomRound= SelvoroManager.Instance.gamesManager.ActiveRoom.GameRound.Value;

        MyPresent = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find((x) => x.user.Id == SelvoroManager.Instance.userData.user.Id);

        if (GameMode == Mode.Offline)
        {
            // Weights are tried from disk, else loaded from the package in a coroutine; the game
            // starts without waiting, because PlayBot defers bot moves until the engine is ready.
            if (!WildBgClientWeights.TryLoadFromDisk())
            {
                StartCoroutine(WildBgClientWeights.LoadFromPackage());
            }
            server = new BackgamonLogic(MaximomRound, false, true);
            Destroy(network);
            panel_douve.gameObject.SetActive(false);
        } else  if (GameMode == Mode.Online)
        {
            // A room member without a seat only watches, so the board stays blocked.
            if ((MyPresent.IsSeat)==false)
            {
                Veiwer = true;
                panel_Block.SetActive(Veiwer);
            }

            // Single-round online games hide the douve panel; offline it is hidden in every case.
            if (MaximomRound==1)
            {
                panel_douve.gameObject.SetActive(false);
            }
        }
        Round_text.text=MaximomRound.ToString();

        SetPlayersData();

        SetLinesIndex();
        
        SetGameData();

        PlayMusic(musicAudioClip);
    }

    /// <summary>
    /// Player timers tick once per physics step, but only online.
    /// </summary>
    private void FixedUpdate()
    {
        PlayersTimer();
    }

    public void FalseKillers()
    {
        for (int i=0 ; i< nuts.Count ;i++)
        {
            nuts[i].Killer = false;
        }
    }
    /// <summary>
    /// Turn -1 passes play to the other player (0 becomes 1, 1 becomes 0); any other value becomes
    /// the new turn directly. The outgoing player's timer, glow, line highlights, killer flags and
    /// widened line buttons are reset first; when FinishGame is set the turn is not changed, yet
    /// the current player's glow is still switched on at the end.
    /// </summary>
    public void SetTurn(int Turn=-1)
    {
        Image ImgUndo ;
        ImgUndo = DiceManager.Button_Undo.GetComponent<Image>();
        
        FalseKillers();
        
        ResizeLinesScale(false);
        
        players[turn].timer.value = 0f;
        PlayersGlows[turn].SetActive(false);
        DeActiveLines();
        
        // Offline, turn 0 is the local user and turn 1 the bot flagged in SetPlayersData: the dice
        // button is interactable only on turn 0, and the block panel covers the board during the
        // bot's turn.
        if (GameMode == Mode.Offline)
        {
            if (!FinishGame )
            {
                DiceManager.Dice_btn.SetActive(true);
            
                if ((Turn!=-1))
                {
                    turn = Turn;
                } else
                {
                    turn++;
                    if (turn == 2)
                    {
                        turn = 0;
                    }
                }
                if (turn == 0)
                {
                    head.DiceManager.Image_Undo.enabled=true;
                    DiceManager.Image_Done.enabled=true;
                    DiceManager.DiceButton.interactable=true;
                    if (showclickLimit<=2)
                    {
                       DiceManager.ShowPanelDiceClick.SetActive(true);
                        showclickLimit++;
                    }
                    DiceManager.ChangeDiceBtnPlayer.SetActive(true);
                    DiceManager.ChangeDiceBtnEnemy.SetActive(false);
                    
                    panel_Block.SetActive(false);
                } else if (turn == 1 )
                {
                    DiceManager.DiceButton.interactable=false;
                    DiceManager.ShowPanelDiceClick.SetActive(false);
                    DiceManager.ChangeDiceBtnPlayer.SetActive(false);
                    DiceManager.ChangeDiceBtnEnemy.SetActive(true);
                
                    panel_Block.SetActive(true);
                }
                players[turn].SetPlayerState();
                
                // Called on every offline turn change, but it starts play only when the new
                // current player is a bot.
                PlayBot();
            }
        } else // Mode.Online
        {
            if (!FinishGame )
            {
                if ((Turn!=-1))
                {
                    turn = Turn;
                } else
                {
                    turn++;
                    if (turn == 2)
                    {
                        turn = 0;
                    }
                }

                // Online, this client gets control only when turn equals its chair number;
                // otherwise undo and dice are disabled, the board is blocked, and both dice-change
                // buttons are hidden.
                if (turn == MyPresent.ChairNumber.Value)
                {
                    ImgUndo.enabled = true;
                    panel_Block.SetActive(false);
                
                    if (showclickLimit<=2)
                    {
                        DiceManager.ShowPanelDiceClick.SetActive(true);
                        showclickLimit++;
                    }

                    DiceManager.DiceButton.interactable=true;
                    DiceManager.ChangeDiceBtnPlayer.SetActive(true);
                    DiceManager.ChangeDiceBtnEnemy.SetActive(false);
                } else
                {
                    ImgUndo.enabled = false;
                
                    panel_Block.SetActive(true);
                    DiceManager.ShowPanelDiceClick.SetActive(false);
                
                    DiceManager.DiceButton.interactable=false;
                    DiceManager.ChangeDiceBtnPlayer.SetActive(false);
                    DiceManager.ChangeDiceBtnEnemy.SetActive(false);
                }
                players[turn].SetPlayerState();
            
                // The new player's countdown starts from the network's TimeToPlay and StartTime.
                players[turn].StartTimer(network.TimeToPlay,network.StartTime);

                panel_douve.Douve_Activity();
            }
        }
        PlayersGlows[turn].SetActive(true);
    }

    /// <summary>
    /// Deactivates every board line and calls Set_Mode on it; win and die lines are not touched.
    /// </summary>
    public void DeActiveLines()
    {
        foreach (backgamon_line line in lines)
        {
            line.ActiveLine(false, false);
            line.Set_Mode();
        }
    }

    /// <summary>
    /// Offline, each line's index is its list position. Online for chair 1 the indexes are reversed
    /// so the board shows flipped: with 24 lines, lines[0] gets 23 and lines[23] gets 0. The final
    /// sort then leaves lines[k] holding index k in both cases.
    /// </summary>
    public void SetLinesIndex()
    {
        if (GameMode == Mode.Offline)
        {
            for (int i=0; i< lines.Count; i++)
            {
                lines[i].index=i;
            }
        }else
        {
            for (int i=0; i< lines.Count; i++)
            {
                lines[i].index=i;
            }

            if (MyPresent.ChairNumber.Value==1)
            {

                List<int> IndexTemp= new List<int>();
                for (int i=lines.Count-1;i>=0;i--)
                {
                    IndexTemp.Add(lines[i].index);
                }

                for (int i=0;i<lines.Count;i++)
                {
                    lines[i].index=IndexTemp[i];
                }
                // For chair 1, the die lines get indexes 24 (black) and -1 (white) and swap places
                // in the list, so Die_lines[0] becomes the white line and matches players[0]; the
                // win lines swap the same way, leaving players[0] with the white line at index 24.
                Die_lines[0].index=24;
                Die_lines[0].line_Mode=Nutmode.black;
                Die_lines[1].index=-1;
                Die_lines[1].line_Mode=Nutmode.white;
                Die_lines=new List<backgamon_line>{Die_lines[1], Die_lines[0]};

                players[0].DeadLine=Die_lines[0];
                players[1].DeadLine=Die_lines[1];

                Win_lines[0].index=-1;
                Win_lines[0].line_Mode=Nutmode.black;

                Win_lines[1].index=24;
                Win_lines[1].line_Mode=Nutmode.white;

                Win_lines=new List<backgamon_line>{Win_lines[1],Win_lines[0]};


                players[0].Vectory_line=Win_lines[0];
                players[1].Vectory_line=Win_lines[1];
                // These lists are built before the sort, so lines[0] to lines[5] here carry
                // indexes 23 to 18, the same logical home points SetPlayersData gave player 0;
                // only the on-screen order differs.
                players[1].WinLine=new List<backgamon_line>{lines[23],lines[22],lines[21],lines[20],lines[19],lines[18]};
                players[0].WinLine=new List<backgamon_line>{lines[0],lines[1],lines[2],lines[3],lines[4],lines[5]};

                // Dice sets and animation handlers swap sides too, and the dice are re-indexed 0
                // to 3 for player 0 and 4 to 7 for player 1.
                var tempDices=DiceManager.Player_0_Dices;
                DiceManager.Player_0_Dices=DiceManager.Player_1_Dices;
                DiceManager.Player_1_Dices=tempDices;
                for (int i=0; i< 4;i++)
                {
                    DiceManager.Player_0_Dices[i].index=i;
                    DiceManager.Player_1_Dices[i].index=i+4;
                }
                DiceManager.DicesAnimation=new List<backgamon_DiceAnimationHandler>{DiceManager.DicesAnimation[1],DiceManager.DicesAnimation[0]};

          }
        }
        lines = lines.OrderBy(line => line.index).ToList();
    }

    /// <summary>
    /// Does nothing unless both a nut and a target are set; when the tween ends, OnMoveComplete is
    /// called with no arguments, so it falls back to _selected_nut.
    /// </summary>
    public void MoveNut()
    {
        if (_selected_nut != null && _target_position != null)
        {   
            _selected_nut.trans.DOLocalMove(_target_position.localPosition, TimeToFinishMoveNut).OnComplete(()=> OnMoveComplete ());
        }
    }
    /// <summary>
    /// With no arguments it uses _selected_nut and its line. _selected_nut is read below even when
    /// arguments are passed, so it must still be set on entry.
    /// </summary>
    public void OnMoveComplete(backgamon_line LINE=null , backgamon_nut nut=null)
    {
        if (LINE==null && nut==null)
        {
            LINE=_selected_nut.MyLine;
            nut=_selected_nut;
        }
        // Nut_Movementing stays true only when the line holds exactly two nuts of different modes;
        // any other count, or two nuts of the same mode, clears it.
        if (LINE.nuts.Count!=2 || (LINE.nuts[0].Mode==LINE.nuts[1].Mode))
        {
            Nut_Movementing=false;
        }
        nut.MyLine.Set_Nuts_At_Line();
        nut.state=_selected_nut.MyLine.state;
        nut.SetScpaceValue();
        players[0].SetSpaceValue();
        players[1].SetSpaceValue();
        // Cleared only after the state and space values are refreshed; from here on, the local nut
        // stands for the moved nut.
        _selected_nut = null;
        _target_position = null;
        
        players[turn].SetPlayerState();
        
        if (nut.MyLine.state==NutState.Win)
        {
            PlaySound(BackHome_sound,0.1f);
        }
        
        // A move made without dice, such as a capture started by KillNut, spends no die: the flag
        // is reset, undo is rechecked, lines are re-lit for the still-selected dice and the bot
        // gets another chance to act. A normal move hands its line to EndUseDice.
        if (nut.MoveWithOutDice)
        {
            DiceManager.CheckUndoActivity();
            nut.MoveWithOutDice=false;
            
            if (DiceManager.SelectedDice!=null && DiceManager.Active_Dices.Count>0)
            
            {
                DiceManager.Active_Lines(DiceManager.SelectedDice.dice);
            }
            PlayBot();
        } else 
        {
            DiceManager.EndUseDice(LINE);
        }
    }
    public void PlayersTimer()
    {
        if (GameMode == Mode.Online)
        {
            players[turn].TimeToMove();
        }
    }

    /// <summary>
    /// Offline, player 0 is the local user's Present and player 1 the first Present with another
    /// user id, flagged as bot. Player 0's home lines are positions 23 down to 18 and player 1's
    /// are 0 to 5, taken before SetLinesIndex sorts the list. Each player's nuts are those whose
    /// Mode number equals the player's index.
    /// </summary>
    public void SetPlayersData()
    {
        if (GameMode == Mode.Offline)
        {
            players[0].present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find((x) => x.user.Id == SelvoroManager.Instance.userData.user.Id);
            players[0].WinLine=new List<backgamon_line>{lines[23],lines[22],lines[21],lines[20],lines[19],lines[18]};
            players[0].DeadLine=Die_lines[0];
            players[0].Vectory_line=Win_lines[0];
            players[0].nuts=nuts.Where(nut => (int)nut.Mode == players[0].index).ToList();
            players[0].SetUiData();

            players[1].present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find((x) => x.user.Id != SelvoroManager.Instance.userData.user.Id);
            players[1].WinLine=new List<backgamon_line>{lines[0],lines[1],lines[2],lines[3],lines[4],lines[5]};
            players[1].DeadLine=Die_lines[1];
            players[1].Vectory_line=Win_lines[1];
            players[1].nuts=nuts.Where(nut => (int)nut.Mode == players[1].index).ToList();
            players[1].IsBot = true;
            players[1].SetUiData();
        } else // Mode.Online
        {
            // Online, only seated Presents count, ordered by ChairNumber so the lowest chair
            // becomes player 0; presents[1] requires at least two seated Presents.
            List<Present> presents=new List<Present>(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents);
            presents=presents.Where(x=>x.IsSeat==true).ToList();
            presents=presents.OrderBy(x=>x.ChairNumber).ToList();

            players[0].present = presents[0];
            players[0].WinLine=new List<backgamon_line>{lines[23],lines[22],lines[21],lines[20],lines[19],lines[18]};
            players[0].DeadLine=Die_lines[0];
            players[0].Vectory_line=Win_lines[0];
            players[0].nuts=nuts.Where(nut => (int)nut.Mode == players[0].index).ToList();
            players[0].SetUiData();

            players[1].present = presents[1];
            players[1].WinLine=new List<backgamon_line>{lines[0],lines[1],lines[2],lines[3],lines[4],lines[5]};
            players[1].DeadLine=Die_lines[1];
            players[1].Vectory_line=Win_lines[1];
            players[1].nuts = nuts.Where(nut => (int)nut.Mode == players[1].index).ToList();
            players[1].SetUiData();
        }
    }

    /// <summary>
    /// Builds the nuts from the factory's three data sets; ResetGame passes the same data to
    /// SetNuts to put them back.
    /// </summary>
    public void SetGameData()

    {
        Factor.CreateNuts(Factor.Nuts_Line_Data, Factor.Nut_Line_Value_Data, Factor.Nuts_Mode_Data);
    }

    /// <summary>
    /// Offline only. Round mirrors server.Round, so each new server round is handled once. If
    /// either server score reaches MaximomRound the game ends: with MaximomRound 3 and scores 3 to
    /// 1, player 0 is shown as winner, and equal scores fall to the else branch with player 1
    /// first. Otherwise the board resets after 0.7 seconds.
    /// </summary>
    public void CheckEndGame()
    {
        if (GameMode==Mode.Offline )
        {
            if (server.Round>Round && !FinishGame)
            {
                Round=server.Round;

                if (server.players[0].Score>=MaximomRound || server.players[1].Score>=MaximomRound)
                {
                    FinishGame=true;
                    
                    if  (server.players[0].Score>server.players[1].Score)
                    {
                        StartCoroutine(panel_victory.fillVictoryPanelData(players[0],players[1]));
                        
                    } else
                    {
                        StartCoroutine(panel_victory.fillVictoryPanelData(players[1],players[0]));
                    }
                } else
                {
                    StartCoroutine(ResetGame(0.7f));
                }
            }
        }
    }

    /// <summary>
    /// GetScoreCount is the number of points the turn player gained this round, passed to the reset
    /// panel.
    /// </summary>
    public IEnumerator ResetGame(float WaitTime)
    {
        int GetScoreCount = 1;
            
        SelvoroLog.Log("RESET ! ! !");

        DiceManager.Selected_Nut.Clear();
        yield return new WaitForSeconds(WaitTime);
        if  (GameMode == Mode.Offline )        
        {
	       // Computed before the scores are copied, because it subtracts the old local score: a
	       // server score of 3 against a local 1 gives 2.
	       GetScoreCount =server.players[server.turn].Score-players[server.turn].Score;
           
            players[0].Score=server.players[0].Score;
            players[1].Score=server.players[1].Score;

            DiceManager.ActiveBlueGlows(new List<backgamon_nut>{});

            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + "Game:Offline:Round");
            DiceManager.Active_Dices.Clear();

        } else if (GameMode == Mode.Online)
        {
            players[0].timer.enabled = false;
            players[1].timer.enabled = false;

            // Same rule online: the old score is kept before the network scores overwrite it.
            var LastScore = players[network.Turn].Score;
            
            players[0].Score=network.Player_0_Score;
            players[1].Score=network.Player_1_Score;
            
            GetScoreCount = players[network.Turn].Score-LastScore;
            
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + "Game:Online:Round");
            panel_douve.ResetDouve();
        }

        players[0].state=NutState.InBoard;
        players[1].state=NutState.InBoard;

        DiceManager.Button_Done.SetActive(false);
        DiceManager.Button_Undo.SetActive(false);

        panel_reset.gameObject.SetActive(true);
        
        StartCoroutine(panel_reset.ShowScores(-1 , GetScoreCount ));
        
        // All eight dice are removed, every board, win and die line is emptied and deactivated,
        // and board lines return to mode none. Win and die lines keep their modes, which KillNut
        // relies on to find a die line.
        DiceManager.Active_Dices.Clear();
        for (int i=0 ; i < 4 ; i++ )
        {
            DiceManager.Player_0_Dices[i].SetDiceState(backgamon_dice.DiceMode.Remove);
            DiceManager.Player_1_Dices[i].SetDiceState(backgamon_dice.DiceMode.Remove);

        }
        
        // This local list shadows the field, so this.lines is used to mean only the board lines.
        var lines= new List<backgamon_line>();
        lines.AddRange(this.lines);
        lines.AddRange(Win_lines);
        lines.AddRange(Die_lines);

        foreach (backgamon_line line in lines )
        {
            line.Active=false;
            line.nuts.Clear();
        }

        foreach (backgamon_line line in this.lines )
        {
            line.line_Mode=Nutmode.none;
        }
        Factor.SetNuts(Factor.Nuts_Line_Data, Factor.Nut_Line_Value_Data, Factor.Nuts_Mode_Data);
        players[0].SetSpaceValue();
        players[1].SetSpaceValue();
    }

    /// <summary>
    /// Takes the first nut on targetline and moves it to the die line of its own color with
    /// MoveWithOutDice set, so OnMoveComplete spends no die; Nut_Movementing stays raised until
    /// that completion.
    /// </summary>
    public void KillNut(backgamon_line targetline)
    {
        Nut_Movementing = true;
        _selected_nut=targetline.nuts.First();

        _selected_nut.MoveWithOutDice=true;
        
        _selected_nut.MyLine.nuts.Remove(_selected_nut);
        _selected_nut.MyLine=Die_lines.Where(x=>x.line_Mode==_selected_nut.Mode).First();
        _selected_nut.MyLine.nuts.Add(_selected_nut);
        _selected_nut.MyPlayer.SetPlayerState();
        
        // The checker takes the dead line's last slot: a line that held 0 checkers now holds 1, in slot 0.
        _selected_nut.trans.SetParent( _selected_nut.MyPlayer.DeadLine.Nuts_Place[_selected_nut.MyPlayer.DeadLine.nuts.Count - 1]);
        
        // Die_lines is indexed by player index here, while MyLine was found by mode, so
        // Die_lines[i] must be players[i].DeadLine with that player's color.
        _target_position = Die_lines[_selected_nut.MyPlayer.index].Nuts_Place[Die_lines[_selected_nut.MyPlayer.index].nuts.Count - 1];

        _selected_nut.Move(Die_lines[_selected_nut.MyPlayer.index],_target_position);
        // After the removal, nuts[0] is the nut left on the target line, which must exist at this
        // point.
        targetline.nuts[0].CheckKillerActivity();
        // Lines are re-lit for the selected dice so the turn can continue after the capture.
        if (DiceManager.SelectedDice!=null && DiceManager.Active_Dices.Count>0)
        {
            DiceManager.Active_Lines(DiceManager.SelectedDice.dice);
        }
        
        PlaySound(Killnut_sound,0.1f);
    }

    /// <summary>
    /// Copies the per-player states from the offline server or from the network, depending on the
    /// mode.
    /// </summary>
    public void GetPlayersStates()
    {
        if (GameMode == Mode.Offline)
        {
            players[0].state=(NutState)server.players[0].state;
            players[1].state=(NutState)server.players[1].state;
        } else
        {
            players[0].state = (NutState)network.Player_0_state;
            players[1].state =(NutState)network.Player_1_state;
        }
    }

    /// <summary>
    /// Offline, a bot cannot move until WildBgEngine is ready, so the call is deferred to a
    /// coroutine.
    /// </summary>
    public void PlayBot()
    {
        if (GameMode == Mode.Offline && !WildBgEngine.IsReady)
        {
            StartCoroutine(PlayBotAfterWeights());
            return;
        }
        if (players[turn].IsBot && players[turn].gameObject.activeInHierarchy)
         {
            StartCoroutine(players[turn].bot.Play_Bot());
         }
    }
    /// <summary>
    /// Polls once per frame until the engine is ready or weight loading has failed, then proceeds
    /// in either case, checking the turn as it is at that moment.
    /// </summary>
    IEnumerator PlayBotAfterWeights()
    {
        while (!WildBgEngine.IsReady && !WildBgClientWeights.Failed)
        {
            yield return null;
        }
        if (players[turn].IsBot && players[turn].gameObject.activeInHierarchy)
        {
            StartCoroutine(players[turn].bot.Play_Bot());
        }
    }
    /// <summary>
    /// Uses the shared SoundManager when one exists; otherwise the local source plays with a pitch
    /// of 1 plus or minus pitchVariation, which is 0.9 to 1.1 for the default.
    /// </summary>
    public void PlaySound(AudioClip audioClip, float pitchVariation = 0.1f)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Play(audioClip, 1f, pitchVariation);
        }
        else
        {
            soundAudioSource.pitch = 1 + Random.Range(-pitchVariation, pitchVariation);
            soundAudioSource.PlayOneShot(audioClip);
        }
    }

    /// <summary>
    /// Without a SoundManager, the clip loops on the local music source.
    /// </summary>
    public void PlayMusic(AudioClip audioClip)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBackgroundMusic(audioClip);
        }
        else
        {
            musicAudioSource.clip = audioClip;
            musicAudioSource.loop = true;
            musicAudioSource.Play();
        }
        
    }
    /// <summary>
    /// With Resize true, each line holding nuts of the player to move keeps its button, widened to
    /// 1.7 on x when both neighbours are free: off the board, an empty own-color line, or a line of
    /// another mode. Lines without that player's nuts get x scale 0, which collapses their button.
    /// With false, every button returns to scale 1, as SetTurn does at each turn change.
    /// </summary>
    public void ResizeLinesScale(bool Resize)
    {
        if (Resize)
        {
            for (int i=0; i <lines.Count; i++)
            {
                int leftLine = i - 1, rightLine = i + 1;
                bool leftLineBool = false, rightLineBool = false;


                if (lines[i].nuts.Count > 0 && (int)lines[i].line_Mode == turn)
                {
                    if (leftLine < 0 || (leftLine >= 0 && (((int)lines[leftLine].line_Mode == turn && lines[leftLine].nuts.Count == 0) || ((int)lines[leftLine].line_Mode!= turn))))
                    {
                        leftLineBool = true;
                    }
                    if (rightLine > 23 || (rightLine <= 23 && (((int)lines[rightLine].line_Mode == turn && lines[rightLine].nuts.Count == 0) || ((int)lines[rightLine].line_Mode != turn))))
                    {
                        rightLineBool = true;
                    }

                    if (rightLineBool && leftLineBool)
                    {
                        lines[i].Button_Trans.localScale = new Vector3(1.7f, 1, 1);
                    }
                    else
                    {
                        lines[i].Button_Trans.localScale = new Vector3(1, 1, 1);

                    }
                }
                else
                {
                    lines[i].Button_Trans.localScale = new Vector3(0, 1, 1);
                }
            }
            return;
        }else
        {
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].Button_Trans.localScale = new Vector3(1, 1, 1);
            }
            return ;
        }
    }          
}
