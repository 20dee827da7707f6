using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;



public class ShelemLogicInterface
{
    private readonly ShelemLogic _logic;
    /// <summary>
    /// Used only when OnResponse is null; with a null client the packet is dropped by the
    /// null-conditional call.
    /// </summary>
    private ShelemNetwork _client;
    /// <summary>
    /// Source for the one pending turn timer; null when no timer is pending.
    /// </summary>
    private CancellationTokenSource _timerCts;
    /// <summary>
    /// When false, StartTimer returns at once, so no bot acts when a turn runs out.
    /// </summary>
    public bool UseInternalTimer { get; set; } = true;
    /// <summary>
    /// Last round count sent to the client; PlayCard compares it with _logic.RoundCount to see
    /// whether the accepted card ended a round.
    /// </summary>
    private int _clientRoundCount;
    /// <summary>
    /// When set, every outgoing result goes here directly and the serialized network path is
    /// skipped.
    /// </summary>
    public Action<ShelemAction,TurnObject,ObjectForSend.TodoEnum> OnResponse;
    public ShelemLogic Logic
    {
        get { return _logic; }
    }
    public ShelemLogicInterface(ShelemNetwork testClient)
    {
        _client = testClient;
        _logic = new ShelemLogic();
    }

    #region Handler methods
    public void HandleData(ShelemAction action, ObjectForSend.TodoEnum todo)
    {
        switch (todo)
        {
            case ObjectForSend.TodoEnum.Shelem_Client_ReadyToPlay:
                StartBidding();
                break;
            case ObjectForSend.TodoEnum.Shelem_Client_Bidding:
                RequestToBid(action.actorId, action.topBidSelected);
                break;
            case ObjectForSend.TodoEnum.Shelem_Client_RemoveExtraCards:
                EndRemovingCardAndStartPlayFirstCard(action.actorId, action.extraCards);
                break;
            case ObjectForSend.TodoEnum.Shelem_Client_PlayCardRequest:
                PlayCard(action.actorId, action.cardId, action.hokme);
                break;
            default:
                break;
        }
    }
    private void PostToClient(ShelemAction action, TurnObject turnObject, ObjectForSend.TodoEnum todo)
    {
        if (OnResponse != null)
        {
            OnResponse(action, turnObject, todo);
        }
        else
        {
            
            string actionJson = Serializer.Serialize(action);
            string turnObjectJson = Serializer.Serialize(turnObject);


            // Payload layout for the network path: index 0 is the action JSON, index 1 the turn
            // object JSON.
            ObjectForSend objectfSend = new ObjectForSend
            {
                todoEnum = todo,
                objectData = new List<string>() { actionJson, turnObjectJson}
            };


            _client?.PacketReceiver(objectfSend);
        }        
    }

    #endregion

    #region Actios
    /// <summary>
    /// Starts bidding and sends the first turn with every player's cards and a 30000 ms turn.
    /// </summary>
    private void StartBidding()
    {
        _logic.StartBidding();
        ShelemAction action = new ShelemAction
        {
            gameState = (byte)_logic.gameState,
            playersDataBeforeAction = _logic.GetPlayersData(),
            playersCards = _logic.GetPlayersCards(),
            turn = _logic.turn
        };
        TurnObject turnObject = new TurnObject
        {
            StartTurnDateTime = Utility.GetUtcNow(),
            LengthTurnMiliSeconds = 30000
        };
        PostToClient(action, turnObject, ObjectForSend.TodoEnum.Shelem_Server_SendFistBidderAndCards);

        StartTimer(turnObject.LengthTurnMiliSeconds);
    }
    private void RequestToBid(byte actor, byte newBid)
    {
        // Captured before the bid is applied, so playersDataBeforeAction shows the seats as they
        // were before this bid.
        List<ShelemPlayerData> usedDatasForActions = _logic.GetPlayersData();

        // A rejected bid sends nothing and leaves the running timer as it was.
        if (!_logic.ChangeBidderTurn(actor, newBid))
        {
            usedDatasForActions.Clear();
            return;
        }
        // When this bid ends the bidding, the king and extra-card message is sent instead of a bid
        // update.
        if (_logic.gameState == ShelemLogic.State.RemoveExtraCards)
        {
            usedDatasForActions.Clear();
            SetKingAndExtraCardsToKing(actor);
            return;
        }
        ShelemAction action = new ShelemAction
        {
            gameState = (byte)_logic.gameState,
            playersDataBeforeAction = usedDatasForActions,
            turn = _logic.turn,
            actorId = actor,
            topBidSelected = _logic.BidValue(),
            actorBid = _logic.players[actor].biddingValue,
            IsActorPass = _logic.players[actor].IsPlayerPass,
        };
        TurnObject turnObject = new TurnObject
        {
            StartTurnDateTime = Utility.GetUtcNow(),
            LengthTurnMiliSeconds = 30000
        };
        PostToClient(action, turnObject, ObjectForSend.TodoEnum.Shelem_Server_UpdateBidAndTurn);
        StartTimer(turnObject.LengthTurnMiliSeconds);
    }
    private void SetKingAndExtraCardsToKing(byte lastActor)
    {
        // Carries the last bid's result together with the extra cards for the seat whose turn it
        // now is.
        ShelemAction action = new ShelemAction
        {
            gameState = (byte)_logic.gameState,
            topBidSelected = _logic.BidValue(),
            actorBid = _logic.players[lastActor].biddingValue,
            IsActorPass = _logic.players[lastActor].IsPlayerPass,
            playersDataBeforeAction = _logic.GetPlayersData(),
            turn = _logic.turn,
            extraCards = _logic.GetExtraCards(_logic.turn),
            team0TotalScore = _logic.table.team0.TotalScore,
            team1TotalScore = _logic.table.team1.TotalScore,
            team0RoundScore = (byte)_logic.table.team0.CurrentRoundScore,
            team1RoundScore = (byte)_logic.table.team1.CurrentRoundScore
        };
        int kingId = _logic.GetKing();
        // A negative id from GetKing leaves action.king at its default.
        if (kingId >= 0)
        {
            action.king = (byte)kingId;
        }
        TurnObject turnObject = new TurnObject
        {
            StartTurnDateTime = Utility.GetUtcNow(),
            LengthTurnMiliSeconds = 7000
        };
        
        
        PostToClient(action, turnObject, ObjectForSend.TodoEnum.Shelem_Server_SetKingAndShowExtraCards);
        StartTimer(turnObject.LengthTurnMiliSeconds);
    }
    private void EndRemovingCardAndStartPlayFirstCard(byte actor, List<byte> selectedCardsForRemove)
    {
        // Player data is read before the removal is applied, as in the other actions.
        ShelemAction action = new ShelemAction
        {
            playersDataBeforeAction = _logic.GetPlayersData()
        };
        List<byte> extraCards = _logic.ApplyExtraCardsAndStartPlayFirstCard(actor, selectedCardsForRemove);
        // An empty list from the logic is treated as a rejected removal: nothing is sent and the
        // timer keeps running.
        if (extraCards.Count == 0)
        {
            return;
        }
        action.extraCards = extraCards;
        action.gameState = (byte)_logic.gameState;
        action.turn = _logic.turn;
        action.topBidSelected = _logic.BidValue();
        action.team0TotalScore = _logic.table.team0.TotalScore;
        action.team1TotalScore = _logic.table.team1.TotalScore;
        action.team0RoundScore = (byte)_logic.table.team0.CurrentRoundScore;
        action.team1RoundScore = (byte)_logic.table.team1.CurrentRoundScore;
        action.tableMatch = _logic.GetCurrentMatch();

        TurnObject turnObject = new TurnObject
        {
            StartTurnDateTime = Utility.GetUtcNow(),
            LengthTurnMiliSeconds = 7000
        };
        PostToClient(action, turnObject, ObjectForSend.TodoEnum.Shelem_Server_StartPlayingCard);
        StartTimer(turnObject.LengthTurnMiliSeconds);
    }
    /// <summary>
    /// hokme is null for a plain play; the bot passes its third value only when it returns one.
    /// </summary>
    private void PlayCard(byte actorId, byte cardId, byte? hokme)
    {
        ShelemAction action = new ShelemAction
        {
            playersDataBeforeAction = _logic.GetPlayersData()
        };

        bool isPlayAccepted = _logic.PlayCard(actorId, cardId, hokme);

        // A rejected card sends nothing and leaves the current timer running.
        if (!isPlayAccepted)
        {
            return;
        }
        
        action.gameState = (byte)_logic.gameState;
        action.turn = _logic.turn;
        action.topBidSelected = _logic.BidValue();
        action.team0TotalScore = _logic.table.team0.TotalScore;
        action.team1TotalScore = _logic.table.team1.TotalScore;
        action.team0RoundScore = (byte)_logic.table.team0.CurrentRoundScore;
        action.team1RoundScore = (byte)_logic.table.team1.CurrentRoundScore;
        action.tableMatch = _logic.GetCurrentMatch();
        action.cardId = cardId;
        action.hokme = (byte)_logic.table.Hokme;


        // Example: with _clientRoundCount 0, the card that makes RoundCount 1 takes this branch
        // and sets _clientRoundCount to 1, so later cards skip it until RoundCount reaches 2.
        if (_logic.RoundCount > _clientRoundCount)
        {
            if (_logic.gameState == ShelemLogic.State.Team0Win || _logic.gameState == ShelemLogic.State.Team1Win)
            {
                PlayLastCardAndSendFinishGame(action);
            }
            else
            {
                ResetRound(action);
            }
            _clientRoundCount = _logic.RoundCount;
            return;
        }

        TurnObject turnObject = new TurnObject
        {
            StartTurnDateTime = Utility.GetUtcNow(),
            LengthTurnMiliSeconds = 13000
        };
        PostToClient(action, turnObject, ObjectForSend.TodoEnum.Shelem_Server_PlayCardResponse);
        StartTimer(turnObject.LengthTurnMiliSeconds);
    }
    private void ResetRound(ShelemAction playCardAction) 
    {       
        // The play-card action is extended rather than rebuilt, so one message carries the last
        // card and the new deal.
        ShelemAction resetRoundAction = playCardAction;
        resetRoundAction.reoundScores = _logic.table.reoundScores;

        // Bidding is restarted before the cards, state and turn are read, so those fields describe
        // the new round.
        _logic.StartBidding();
        resetRoundAction.playersCards = _logic.GetPlayersCards();

        resetRoundAction.gameState = (byte)_logic.gameState;
        resetRoundAction.turn = _logic.turn;

        TurnObject turnObject = new TurnObject
        {
            StartTurnDateTime = Utility.GetUtcNow(),
            LengthTurnMiliSeconds = 30000
        };
        PostToClient(resetRoundAction, turnObject, ObjectForSend.TodoEnum.Shelem_Server_ResetGameAndStartBidding);
        StartTimer(turnObject.LengthTurnMiliSeconds);
    }
    private void PlayLastCardAndSendFinishGame(ShelemAction playCardAction)
    {
        // Unlike ResetRound, no timer is started here, so no bot acts after the game ends.
        ShelemAction resetRoundAction = playCardAction;
        resetRoundAction.reoundScores = _logic.table.reoundScores;
        resetRoundAction.gameState = (byte)_logic.gameState;

        TurnObject turnObject = new TurnObject
        {
            StartTurnDateTime = Utility.GetUtcNow(),
            LengthTurnMiliSeconds = 30000
        };

        PostToClient(resetRoundAction, turnObject, ObjectForSend.TodoEnum.Shelem_Server_FinishGame);
    }
    private void BotActsOnEndTimer(byte actorId)
    {
        // Read by position: index 0 is the actor; index 1 is the bid or card; an optional index 2
        // is the hokme. An empty list means the bot does nothing.
        List<byte> actions = _logic.players[actorId].bot.OnTimerEnd(actorId);
        if (actions.Count == 0)
        {
            return;
        }
        switch(_logic.gameState)
        {
            case ShelemLogic.State.Bidding:
                RequestToBid(actions[0], actions[1]);
                break;
            case ShelemLogic.State.RemoveExtraCards:
                // The bot's removal always sends an empty selection; the logic decides which cards
                // go.
                EndRemovingCardAndStartPlayFirstCard(actions[0], new List<byte>());
                break;
            case ShelemLogic.State.DeclaringHokm:
            case ShelemLogic.State.PlayingCard:
                // Both DeclaringHokm and PlayingCard go through PlayCard; a third value is taken
                // as the hokme.
                if (actions.Count == 3)
                {
                    PlayCard(actions[0], actions[1], actions[2]);
                }
                else
                {
                    PlayCard(actions[0], actions[1], null);
                }
                break;
        }
    }

    #endregion

    #region TimerLogic
    /// <summary>
    /// StartTimer does not await this task. A cancel during the delay throws TaskCanceledException,
    /// which is swallowed. The flag check covers a cancel that lands just as the delay completes.
    /// </summary>
    private async Task Timer(TimeSpan waitTime, Action action, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(waitTime, cancellationToken);
            if (!cancellationToken.IsCancellationRequested)
            {
                action();
            }
        }
        catch (TaskCanceledException)
        {
            // Handle task cancellation
        }
    }
    /// <summary>
    /// Does nothing when no timer is pending; public so a caller can stop the pending bot action.
    /// </summary>
    public void CancelCurrentTimer()
    {
        if(_timerCts!= null)
        {
            _timerCts.Cancel();
            _timerCts.Dispose();
            _timerCts = null;
        }

    }
    private void StartTimer(int milisecondTime)
    {
        if (!UseInternalTimer)
        {
            return;
        }
        // Cancelling first keeps an earlier turn's timer from making a bot act on a later turn.
        CancelCurrentTimer();
        
        _timerCts = new CancellationTokenSource();
        Timer(new TimeSpan(0, 0, 0, 0, milisecondTime), () => {
            // _logic.turn is read when the timer fires, not when it was started.
            BotActsOnEndTimer(_logic.turn);
        }, _timerCts.Token);
    }
    #endregion
}
