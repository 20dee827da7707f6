#nullable enable
using Network;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static MenschNetwork;
public class MenschNetwork : MonoBehaviour
{

    public GamesChatManager gameschatmanager;

    #region Variables

    [Header("Recive  Values")]

    public int Dice;
    /// <summary>
    /// Starts at -1 and is overwritten with action.Turn by the start, confirm, dice-confirm and
    /// did-not-play messages.
    /// </summary>
    public int Turn = -1;
    public int NutIndex;
    /// <summary>
    /// Latest server snapshot of every nut; entry i is applied to MenschManager.head.Nuts[i] by
    /// GetDiceValue and GetNutMove.
    /// </summary>
    public List<MenschLogicNut_DataForSend> NutsData = new List<MenschLogicNut_DataForSend>();
    public List<GameResult> result = new();
    /// <summary>
    /// Milliseconds, copied from TurnObject.LengthTurnMiliSeconds.
    /// </summary>
    public int  TimerLengthTime;
    public int ExtraTime;
    public DateTime StartTime = DateTime.UtcNow;
    /// <summary>
    /// If this is false for a non-viewer, the next start or confirm message only refreshes the
    /// timer and Turn, then sets this back to true without animating anything.
    /// </summary>
    public bool LoadGame = true;

    readonly List<int> Todos = new()
    {
        (int)ObjectForSend.TodoEnum.Mencsh_ActionTakeDiceConfirmFromServer,
        (int)ObjectForSend.TodoEnum.Mencsh_StartGameFromServer,
        (int)ObjectForSend.TodoEnum.Mencsh_ActionConfirmFromServer,
        (int)ObjectForSend.TodoEnum.Mencsh_EndGameFromServer,
        (int)ObjectForSend.TodoEnum.Mencsh_PlayerDidnotPlay
    };
    readonly List<int> OutGame_Todos = new()
    {
        (int)ObjectForSend.TodoEnum.Mencsh_ExitGameFromServer,
        (int)ObjectForSend.TodoEnum.Mencsh_sendAdminToNewCoAdmin,
        (int)ObjectForSend.TodoEnum.Create_Room_Statement,
        (int)ObjectForSend.TodoEnum.BackHome_Backgemis
    };


    [Space(30f)]
    [Header("ObServer Data Recive From Server")]
    #region Observer Data

    protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
    /// <summary>
    /// When the queue holds this many packets, ReceiveMessage drops the oldest; with 100 queued,
    /// the 101st arrival discards the first and the count stays at 100.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;

    #endregion

    #endregion

    #region Mono Methods

    /// <summary>
    /// Clearing first keeps packets queued before a previous disable from being replayed; OnDisable
    /// removes the handler registered here.
    /// </summary>
    private void OnEnable()
    {
        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }

        Network.SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
    }

    /// <summary>
    /// Only enqueues, so board changes happen in Update through ProcessMessage rather than at the
    /// moment a packet arrives.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        if (buffer.Count >= bufferCapacity)
        {
            buffer.Dequeue();
            SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend");
        }

        buffer.Enqueue(objectForSend);
    }

    private void ProcessMessage(ObjectForSend objectForSend)
    {
        if (objectForSend != null)
        {
            HandelData(objectForSend);
        }
    }
    private void Update()
    {


        // At most one packet is handled per frame in FIFO order, so a burst of five packets takes
        // five frames to apply.
        if (buffer.Count > 0)
        {
            ObjectForSend objectForSend = buffer.Dequeue();
            ProcessMessage(objectForSend);
        }
    }

    #endregion Mono Methods


    #region Methods
    void HandelData(ObjectForSend receive_objectforsend)
    {
        if (receive_objectforsend != null)
        {
            // Placeholders only; TryDeserializeGameAction overwrites both through its out
            // parameters.
            MenschAction action = new MenschAction();
            TurnObject turnObject = new TurnObject();

            if (Todos.Contains(receive_objectforsend.todo))
            {
                if (!TryDeserializeGameAction(receive_objectforsend, out action, out turnObject))
                {
                    return;
                }

                // Falls back to ActiveGame.room when ActiveRoom is null; for example, ActiveRoom
                // null and ActiveGame.room.Id 5 gives 5.
                long? activeRoomId = SelvoroManager.Instance?.gamesManager?.ActiveRoom?.Id
                                     ?? SelvoroManager.Instance?.gamesManager?.ActiveGame?.room?.Id;
                if (!activeRoomId.HasValue)
                {
                    SelvoroLog.LogColor($"[MenschNetwork] Skip message: ActiveRoom / ActiveGame.room is null. Todo={receive_objectforsend.todoEnum}", Color.gold);
                    return;
                }

                // A packet addressed to another room is logged and discarded.
                if (action.RoomId != activeRoomId.Value)
                {
                    SelvoroLog.LogColor($"{action.RoomId}Server RoomID<___>Selvoro RoomID{activeRoomId.Value}",Color.gold);
                    return;
                }

                switch (receive_objectforsend.todoEnum)
                {
                    case ObjectForSend.TodoEnum.Mencsh_ActionTakeDiceFromClient:
                        break;

                    case ObjectForSend.TodoEnum.Mencsh_ActionFromClient:
                        break;

                    case ObjectForSend.TodoEnum.Mencsh_StartGameFromServer:
                    case ObjectForSend.TodoEnum.Mencsh_ActionConfirmFromServer:
                        if (MenschManager.head.TempTimer != null)
                            MenschManager.head.TempTimer.value = 0;
                        // The timer fields are refreshed before the LoadGame check, so even a
                        // skipped message restarts the turn timer.
                        StartTime = turnObject.StartTurnDateTime;
                        TimerLengthTime = turnObject.LengthTurnMiliSeconds;
                        Turn = action.Turn;
                        if (!LoadGame && !MenschManager.head.IsViewer)
                        {
                            LoadGame = true;
                            break;
                        }
                        else if (LoadGame)
                        {
                            // Turns off the glow of the player MenschManager.head.Turn still
                            // points at, before the new turn is shown.
                            MenschManager.head.players[MenschManager.head.Turn].Glow.SetActive(false);
                            // A null Nuts_Data leaves the previous snapshot in place.
                            if (action.Nuts_Data != null)
                            {
                                NutsData = new List<MenschLogicNut_DataForSend>(action.Nuts_Data);
                            }
                            else
                            {
                                SelvoroLog.Log("[ [ [ List<MenschLogicNut_DataForSend> action.Nuts_Data  is Null ] ] ]");
                            }
                            // A NutIndex of -1 means no nut was chosen, so this is a dice-only
                            // update; for example, Dice 4 with NutIndex -1 shows a 4 and stops
                            // here.
                            if (action.Dice != 0 && action.NutIndex == -1)
                            {
                                Dice = (int)action.Dice;
                                GetDiceValue();
                                return;
                            }
                            if (action.NutIndex != -1)
                            {
                                // When the local dice still shows 0, the move's dice value is
                                // displayed first so the die and the nut move agree.
                                if (MenschManager.head.Dice.DiceValue == 0)
                                {
                                    Dice = (int)action.Dice;
                                    MenschManager.head.Dice.GetDiceRequest(Dice);
                                }
                                NutIndex = (int)action.NutIndex;
                                StartCoroutine(GetNutMove(receive_objectforsend.todo));
                                return;
                            }

                        }
                        break;

                    case ObjectForSend.TodoEnum.Mencsh_ActionTakeDiceConfirmFromServer:
                        Turn = action.Turn;
                        Dice = (int)action.Dice;
                        // Unlike the start and confirm branch, Nuts_Data is copied here without a
                        // null check.
                        NutsData = new List<MenschLogicNut_DataForSend>(action.Nuts_Data);
                        GetDiceValue();
                        break;

                    case ObjectForSend.TodoEnum.Mencsh_EndGameFromServer:
                        result = Serializer.Deserialize<List<GameResult>>(receive_objectforsend.objectData[2]);
                        SelvoroManager.Instance.userData.SetGameResult(result);
                        Dice = (int)action.Dice;
                        NutsData = new List<MenschLogicNut_DataForSend>(action.Nuts_Data);
                        NutIndex = (int)action.NutIndex;
                        StartCoroutine(GetNutMove(receive_objectforsend.todo));
                        break;

                    case ObjectForSend.TodoEnum.Mencsh_PlayerDidnotPlay:
                        SelvoroLog.Log("(((((((((   1 7 3 0   )))))))))))");
                        StartTime = turnObject.StartTurnDateTime;
                        TimerLengthTime = turnObject.LengthTurnMiliSeconds;
                        // On a timeout, the current player's glow, nuts and dice glow are switched
                        // off before SetTurn moves to the new turn.
                        MenschManager.head.players[MenschManager.head.Turn].Glow.SetActive(false);
                        MenschManager.head.players[MenschManager.head.Turn].DeActiveNuts();
                        MenschManager.head.Dice.Glow.enabled = false;
                        Turn = action.Turn;
                        MenschManager.head.SetTurn(Turn, 0);
                        MenschManager.head.PlaySound(MenschManager.head.TimerEnd);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Expects at least two payload strings: index 0 is the MenschAction and index 1 is the
    /// TurnObject. Returns false when data is missing, when the action is null, or when an
    /// exception is thrown, which is logged. A true result can still come with a null turnObject.
    /// </summary>
    private bool TryDeserializeGameAction(ObjectForSend packet, out MenschAction action, out TurnObject turnObject)
    {
        action = null;
        turnObject = null;

        try
        {
            if (packet.objectData == null || packet.objectData.Count < 2)
            {
                return false;
            }

            action = Serializer.Deserialize<MenschAction>(packet.objectData[0]);
            turnObject = Serializer.Deserialize<TurnObject>(packet.objectData[1]);
            return action != null;
        }
        catch (Exception ex)
        {
            SelvoroLog.LogColor($"[Network] Deserialize failed. Todo={packet.todoEnum}, Error={ex}", Color.gold);
            return false;
        }
    }
    /// <summary>
    /// Sends the room id, the room admin id and the local user id as two serialized payloads; this
    /// is the only sender here that sets sendDateTime.
    /// </summary>
    public void SendReady()
    {
        if (!MenschManager.head.IsViewer)
        {
            Room room = new Room();
            room.Id = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            room.AdminUserId = SelvoroManager.Instance.gamesManager.ActiveRoom.AdminUserId;
            User user = new User();
            user.Id = SelvoroManager.Instance.userData.user.Id;
            string value = Serializer.Serialize(room);
            string value2 = Serializer.Serialize(user);
            ObjectForSend objectForSend = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.Mencsh_ReadyFromClient,
                stateEnum = new[] { ObjectForSend.StateEnum.Mencsh_InGame },
                objectDataType = new List<string>
                {
                    room.GetType().Name,
                    user.GetType().Name
                },
                objectData = new List<string> { value, value2 }
            };
            SocketService.Instance.Send(objectForSend);
        }
    }

    /// <summary>
    /// Carries only the room and the local chair number; no dice value is sent.
    /// </summary>
    public void SendDiceRequest()
    {
        if (!MenschManager.head.IsViewer)
        {
            MenschAction menschAction = new MenschAction
            {
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = MenschManager.head.MyPresent.ChairNumber
            };

            string objectData = Serializer.Serialize(menschAction);
            ObjectForSend objectForSend = new ObjectForSend
            {
                todoEnum = ObjectForSend.TodoEnum.Mencsh_ActionTakeDiceFromClient,
                stateEnum = new[] { ObjectForSend.StateEnum.Mencsh_InGame },
                objectData = new List<string> { objectData },
                objectDataType = new List<string> { menschAction.GetType().Name }
            };

            SocketService.Instance.Send(objectForSend);

        }
    }

    /// <summary>
    /// The parameter hides the NutIndex field, which is set only when a server message arrives in
    /// HandelData.
    /// </summary>
    public void SenkNutMoveRequest(int NutIndex)
    {
        if (!MenschManager.head.IsViewer)
        {
            MenschAction menschAction = new MenschAction
            {
                RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id,
                ChairNumber = MenschManager.head.MyPresent.ChairNumber,
                NutIndex = NutIndex
            };

            string objectData = Serializer.Serialize(menschAction);
            ObjectForSend objectForSend = new ObjectForSend
            {
                todoEnum = ObjectForSend.TodoEnum.Mencsh_ActionFromClient,
                stateEnum = new[] { ObjectForSend.StateEnum.Mencsh_InGame },
                objectData = new List<string> { objectData },
                objectDataType = new List<string> { menschAction.GetType().Name }
            };

            SocketService.Instance.Send(objectForSend);
        }
    }

    /// <summary>
    /// Works on a copy of NutsData, so the loop sees a fixed list. MenschManager.head.Nuts needs at
    /// least as many entries as the snapshot. Once the data is applied, the dice is shown with
    /// Dice.
    /// </summary>
    public void GetDiceValue()
    {
        var tempNutsdata = new List<MenschLogicNut_DataForSend>(NutsData);

        for (int i = 0; i < tempNutsdata.Count; i++)
        {
            MenschManager.head.Nuts[i].Data = tempNutsdata[i];
        }

        MenschManager.head.Dice.GetDiceRequest(Dice);
    }

    /// <summary>
    /// Blocks the dice, then gives the moving nut its new data so that Move reads its target from
    /// Data.My_Cell_PlayerList_Index. It waits for the animation to finish before the other nuts
    /// are updated, so a capture appears only after the mover arrives.
    /// </summary>
    public IEnumerator GetNutMove(int todo = 0, float waitmoretime = 0)
    {
        yield return new WaitForSeconds(waitmoretime);
        MenschManager.head.Dice.DiceBlocker.SetActive(true);
        var tempNutsdata = new List<MenschLogicNut_DataForSend>(NutsData);
        MenschManager.head.Nuts[NutIndex].Data = tempNutsdata[NutIndex];
        yield return StartCoroutine(MenschManager.head.Nuts[NutIndex].Move());

        // The mover is skipped here and handled after the loop; GetNutState on another nut can
        // call Die when its data puts it back in its home cell.
        for (int i = 0; i < tempNutsdata.Count; i++)
        {
            if (i != NutIndex)
            {
                MenschManager.head.Nuts[i].Data = tempNutsdata[i];
                MenschManager.head.Nuts[i].GetNutState(tempNutsdata[i]);
            }
        }
        MenschManager.head.Nuts[NutIndex].Data = tempNutsdata[NutIndex];
        MenschManager.head.Nuts[NutIndex].GetNutState(tempNutsdata[NutIndex]);
        if (todo == (int)ObjectForSend.TodoEnum.Mencsh_EndGameFromServer)
        {
            MenschManager.head.VictoryPanel.Victory();
        }
    }
    private void OnDisable()
    {
        // The null-conditional lets this run when the registry is unavailable, and the buffer is
        // still cleared.
        Network.SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(ReceiveMessage);

        if (buffer != null)
        {
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Disable.");
        }
    }


    #endregion Methods
}
