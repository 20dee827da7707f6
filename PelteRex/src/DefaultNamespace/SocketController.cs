using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core.Easing;

namespace DefaultNamespace
{
    /// <summary>
    /// Although the class derives from SocketManager, no method here sends through the base class;
    /// every send goes through the socket manager held by SelvoroManager.Instance.
    /// </summary>
    [Obsolete("Legacy socket stack. Product code uses Network.SocketController and SocketService. Do not extend.")]
    public class SocketController : SocketManager
    {
        private SocketManager socketManager;
    /// <summary>
    /// Sends no payload: both data lists stay empty and the request carries only the game's state
    /// code with suffix 2. For example, Checkers gives 1200 + 2 = 1202.
    /// </summary>
    public void GetRunningGameRoom(int gameId)
    {
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.GetRoomPeresentUserViewer,
            state = new[] { GenerateStateFromGameIdAndLastTwoDigits(gameId, 2) },
            objectDataType = new List<string>(),
            objectData = new List<string>()
        };

        // The second argument of SendRequest is 5 here and in every other sender except ExitRoom,
        // which passes 1.
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    /// <summary>
    /// Serializes the room and places it in the payload under its runtime type name, with the same
    /// suffix 2 as the id overload.
    /// </summary>
    public void GetRunningGameRoom(Room room)
    {
        string roomSerialized = Serializer.Serialize<Room>(room);
        // If serialization yields null or an empty string, the method returns silently, so nothing
        // is sent and the caller is not told.
        if (String.IsNullOrEmpty(roomSerialized))
        {
            return;
        }

        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.GetRunningGameRoom,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 2) },
            objectDataType = new List<string> { room.GetType().Name, },
            objectData = new List<string> { roomSerialized, }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    /// <summary>
    /// Id-only lookup with an empty payload, like the GetRunningGameRoom id overload, but it uses
    /// suffix 1. For example, Chess gives 1201.
    /// </summary>
    public void GetRoom(int gameId)
    {
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.GetRoomPeresentUser,
            state = new[] { GenerateStateFromGameIdAndLastTwoDigits(gameId, 1) },
            
            objectDataType = new List<string>(),
            objectData = new List<string>()
        };

        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }

    /// <summary>
    /// Follows the same guard and payload layout as the Room overload of GetRunningGameRoom; the
    /// only difference is the state suffix, 1 instead of 2.
    /// </summary>
    public void GetRoom(Room room)
    {
        string roomSerialized = Serializer.Serialize<Room>(room);
        if (String.IsNullOrEmpty(roomSerialized))
        {
            return;
        }

        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.GetRunningGameRoom,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { room.GetType().Name, },
            objectData = new List<string> { roomSerialized, }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    /// <summary>
    /// Sends two models in one request: the room to create and a Present for the creator. The
    /// creator's Present is unseated and not ready, with ChairNumber 255, the same value
    /// CreatePresent uses.
    /// </summary>
    public void CreateRoom( Room room)
    {
        var reqRoom = room;
        // The creator's Present is built before the null check, so
        // SelvoroManager.Instance.userData.user must already be set even when room is null.
        var creatorPresent = new Present
        {
            IsSeat = false,
            IsReady = false,
            ChairNumber = 255,
            UserId = SelvoroManager.Instance.userData.user.Id,
        };
        // A null room returns silently before anything is serialized or sent.
        if (reqRoom == null)
        {
            return;
        }

        // reqRoom is the same reference the caller passed, so these two assignments clear Id and
        // CreatorUser on the caller's own Room object, not on a copy.
        reqRoom.Id = 0;
        reqRoom.CreatorUser = null;
        string serializedCreatorRoom = Serializer.Serialize<Room>(reqRoom); // مدل باید در سمت سیستم دی سریالایز شود  
        string serializedCretorPresent = Serializer.Serialize<Present>(creatorPresent); // مدل باید در سمت سیستم دی سریالایز شود  

        // The state code comes from room.GameId, which is the same object as reqRoom, so the null
        // check above also protects this read.
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.CreateRoom,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string>()
                { reqRoom.GetType().Name, creatorPresent.GetType().Name, }, // باید در سمت سیستم دی سریالایز شوند
            objectData = new List<string> { serializedCreatorRoom, serializedCretorPresent } // باید این ها به ترتیب قبل باشند
         
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    /// <summary>
    /// Builds the current user's Present for an existing room, using room.Id, unseated, not ready
    /// and chair 255. It sends that Present alone. A null room throws on room.Id before anything is
    /// sent.
    /// </summary>
    public void CreatePresent(Room room)
    {
        Present present = new Present()
        {
            IsSeat = false,
            IsReady=false,
            RoomId = room.Id,
            ChairNumber = 255,
            UserId = SelvoroManager.Instance.userData.user.Id
        };

        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.CreatePresent,
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }

    
    /// <summary>
    /// The room argument is read only for GameId to build the state code. The caller's Present is
    /// serialized exactly as passed; its seat fields are not changed here.
    /// </summary>
    public void PresentSeatDown(Room room, Present present)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.PresentSeatTrue,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }

    public void PresentSeatUp(Room room, Present present)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.PresentSeatFalse,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }

    public void PresentReady(Room room, Present present)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.PresentReadyTrue,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }

    /// <summary>
    /// Mirror of PresentReady with PresentReadyFalse. The Present is again serialized without
    /// changes.
    /// </summary>
    public void PresentNotReady(Room room, Present present)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.PresentReadyFalse,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    /// <summary>
    /// Sends two entries, the Present and the serialized user id. The second type name is the
    /// literal "int", not GetType().Name, which would give "Int32" for an int. Both lists must keep
    /// the same order.
    /// </summary>
    public void AddBot(Room room, Present present, int userId)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        string userIdSerialized = Serializer.Serialize<int>(userId);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.AdminSitRobot,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { present.GetType().Name,"int" },
            objectData = new List<string> { presentSerialzed,userIdSerialized }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    public void RemoveBot(Room room, Present present, int userId)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        string userIdSerialized = Serializer.Serialize<int>(userId);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.AdminGetUpRobot,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { present.GetType().Name,"int" },
            objectData = new List<string> { presentSerialzed,userIdSerialized }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    public void FillFulBot(Room room, Present present)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.FillFullRobot,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    /// <summary>
    /// The Present is optional. When it is omitted, a minimal one is built with only RoomId and the
    /// current user's Id, and every other field keeps the Present type's defaults.
    /// </summary>
    public void ExitRoom(Room room,Present present=null)
    {
        if (present == null)
        {
            present = new Present()
            {
                RoomId = room.Id,
                UserId = SelvoroManager.Instance.userData.user.Id
            };
        }
        var presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.PeresentExitRoom,
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };

        // This is the only sender that passes 1 instead of 5 as the second SendRequest argument.
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,1);
    }

    #region quickMatch

    /// <summary>
    /// Builds a new Room from the game with Room.CreateRoom and stamps the chest id onto it (0 when
    /// the argument is left out). It then sends that room together with a Present holding only the
    /// current user's Id.
    /// </summary>
    public void QuickMatch(Game game, int chestId=0)
    {
        Room room = new Room().CreateRoom(game);
        room.ChestId = chestId;

        Present present = new Present()
        {
            UserId = SelvoroManager.Instance.userData.user.Id
        };

        ObjectForSend adminSendData = new ObjectForSend();

        string serializedRoom = Serializer.Serialize<Room>(room);
        string serializedPresent = Serializer.Serialize<Present>(present);

        adminSendData.sendDateTime = DateTime.UtcNow;
        adminSendData.todoEnum = ObjectForSend.TodoEnum.QuickMatchRequest;
        // The state code is taken from game.Id rather than from the freshly built room, so it does
        // not depend on what CreateRoom puts in GameId.
        adminSendData.state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(game.Id, 1) };
        adminSendData.objectDataType = new List<string> { room.GetType().Name, present.GetType().Name };
        // The room comes first and the Present second, matching the order of the type names on the
        // line above.
        adminSendData.objectData = new List<string> { serializedRoom, serializedPresent };
        
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    /// <summary>
    /// Sends the caller's Present under CancelQuickMatchRequest, with the state code taken from
    /// game.Id as QuickMatch does.
    /// </summary>
    public void QuickMatchCancel(Game game,Present present)
    {
        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            todoEnum = ObjectForSend.TodoEnum.CancelQuickMatchRequest,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(game.Id, 1) },
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        if (adminSendData != null)
        {
            SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
        }
    }

    /// <summary>
    /// Viewer entry uses suffix 1, not the suffix 2 used by GetRunningGameRoom. The Present carries
    /// only RoomId and the current user's Id.
    /// </summary>
    public void JoinRunningGameAsViewer(Room room)
    {
        Present present = new Present()
        {
            RoomId = room.Id,
            UserId = SelvoroManager.Instance.userData.user.Id
        };

        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.EnterViewerPresent,
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }

    public void ExitRoomAsViewer(Room room)
    {
        Present present = new Present()
        {
            RoomId = room.Id,
            UserId = SelvoroManager.Instance.userData.user.Id
        };

        string presentSerialzed = Serializer.Serialize<Present>(present);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.ExitViewerPresent,
            objectDataType = new List<string> { present.GetType().Name },
            objectData = new List<string> { presentSerialzed }
        };

        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    #endregion

    /// <summary>
    /// Writes room.Id into the caller's Message before serializing, so the caller's object is
    /// changed in place. This is the only method that uses suffix 10; for example, Tarneeb gives
    /// 1600 + 10 = 1610.
    /// </summary>
    public void ChatInGameAction(Message message, Room room)
    {
        message.RoomId = room.Id;
        var serializedMessage = Serializer.Serialize<Message>(message);
        var adminSendData = new ObjectForSend
        {

            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 10) },
            todoEnum = ObjectForSend.TodoEnum.AddMessage,
            objectDataType = new List<string> { message.GetType().Name },
            objectData = new List<string> { serializedMessage }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    
    /// <summary>
    /// Sends a fresh StreamModel holding only roomId; any other StreamModel fields keep their
    /// defaults.
    /// </summary>
    public void GetStreamRoom(Room room)
    {
        StreamModel model = new StreamModel();
        model.roomId = room.Id;
        var serializedMessage = Serializer.Serialize<StreamModel>(model);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.GetStreamRoom,
            objectDataType = new List<string> { model.GetType().Name },
            objectData = new List<string> { serializedMessage }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    
    public void JoinStreamRoom(Room room)
    {
        StreamModel model = new StreamModel();
        model.roomId = room.Id;
        var serializedMessage = Serializer.Serialize<StreamModel>(model);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.JoinStreamRoom,
            objectDataType = new List<string> { model.GetType().Name },
            objectData = new List<string> { serializedMessage }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    
    public void LeftStreamRoom(Room room)
    {
        StreamModel model = new StreamModel();
        model.roomId = room.Id;
        var serializedMessage = Serializer.Serialize<StreamModel>(model);
        var adminSendData = new ObjectForSend
        {
            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.LeftStreamRoom,
            objectDataType = new List<string> { model.GetType().Name },
            objectData = new List<string> { serializedMessage }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    
    /// <summary>
    /// Unlike the three stream-room methods above, this one sends the caller's StreamModel as
    /// passed. The room supplies only GameId for the state code.
    /// </summary>
    public void SendStreamOffer(StreamModel streamModel,Room room)
    {
        var serializedMessage = Serializer.Serialize<StreamModel>(streamModel);
        var adminSendData = new ObjectForSend
        {

            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.HandleStreamOffer,
            objectDataType = new List<string> { streamModel.GetType().Name },
            objectData = new List<string> { serializedMessage }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    
    public void SendStreamAnswer(StreamModel streamModel,Room room)
    {
        var serializedMessage = Serializer.Serialize<StreamModel>(streamModel);
        var adminSendData = new ObjectForSend
        {

            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.HandleStreamAnswer,
            objectDataType = new List<string> { streamModel.GetType().Name },
            objectData = new List<string> { serializedMessage }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }
    public void SendStreamCandidate(StreamModel streamModel,Room room)
    {
        var serializedMessage = Serializer.Serialize<StreamModel>(streamModel);
        var adminSendData = new ObjectForSend
        {

            sendDateTime = DateTime.UtcNow,
            state = new int[] { GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1) },
            todoEnum = ObjectForSend.TodoEnum.HandleStreamCandidate,
            objectDataType = new List<string> { streamModel.GetType().Name },
            objectData = new List<string> { serializedMessage }
        };
        SelvoroManager.Instance.socketManager.SendRequest(adminSendData,5);
    }


    /// <summary>
    /// Maps a game id to one of fourteen bases, from 1200 to 4400 in steps of 200, with two games
    /// per base. It then adds the suffix without any range check. For example, Backgammon with
    /// suffix 1 gives 3201. A suffix of 200 or more would land on the next base, so 1200 + 200
    /// gives 1400, which is Yazy's base.
    /// </summary>
    private int GenerateStateFromGameIdAndLastTwoDigits(int gameId, int lastTwoDigits)
    {
        // gameId is compared against eGame values cast to int, so callers can pass Room.GameId or
        // Game.Id directly without converting to the enum.
        switch (gameId)
        {
            case (int)eGame.Checkers:
                return 1200 + lastTwoDigits;
            case (int)eGame.Chess:
                return 1200 + lastTwoDigits;
            case (int)eGame.Tarneeb:
                return 1600 + lastTwoDigits;
            case (int)eGame.Khanashirkat:
                return 1600 + lastTwoDigits;
            case (int)eGame.Checkers1vs1:
                return 1800 + lastTwoDigits;
            case (int)eGame.Batak:
                return 1800 + lastTwoDigits;
            case (int)eGame.Hokom:
                return 2000 + lastTwoDigits;
            case (int)eGame.ParchisComunJoft:
                return 2000 + lastTwoDigits;
            case ((int)eGame.Yazy):
                return 1400 + lastTwoDigits;

            case (int)eGame.Shishbesh:
                return 1400 + lastTwoDigits;

            case (int)eGame.Poker:
                return 2200 + lastTwoDigits;

            case (int)eGame.Okey:
                return 2200 + lastTwoDigits;
            case (int)eGame.SevenOPoker:
                return 2400 + lastTwoDigits;
            case (int)eGame.Shetaranj:
                return 2400 + lastTwoDigits;
            case (int)eGame.Belote:
            {
                return 2600 + lastTwoDigits;
            }
            case (int)eGame.LostQueen:
            {
                return 2600 + lastTwoDigits;
            }
            case (int)eGame.TrickTaking:
            {
                return 2800 + lastTwoDigits;
            }
            case (int)eGame.Crazy:
            {
                return 2800 + lastTwoDigits;
            }
            // Archtect, Solo, Backgammon, Draughts10x10, ParchisEspanol and Mahmodi add the
            // suffix to their base like the others; Solo with suffix 2 gives 3002.
            case (int)eGame.Archtect:
                return 3000 + lastTwoDigits;
            case (int)eGame.Solo:
                return 3000 + lastTwoDigits;
            case (int)eGame.Backgammon:
                return 3200 + lastTwoDigits;

            case (int)eGame.Draughts10x10:
                return 3200 + lastTwoDigits;

            case (int)eGame.GhostChess:
                return 3400 + lastTwoDigits;

            case (int)eGame.BackgammonAcey:
                return 3400 + lastTwoDigits;

            case (int)eGame.MovingBlock:
                return 3600 + lastTwoDigits;

            case (int)eGame.FarmCounting:
                return 3600 + lastTwoDigits;

            case (int)eGame.ParchisEspanol:
                return 3800 + lastTwoDigits;

            case (int)eGame.Mahmodi:
                return 3800 + lastTwoDigits;

            case (int)eGame.Rami141:
                return 4000 + lastTwoDigits;

            case (int)eGame.BackgammonPlakoto:
                return 4000 + lastTwoDigits;

            case (int)eGame.Necklace:
                return 4200 + lastTwoDigits;

            case (int)eGame.CheckersPolish:
                return 4200 + lastTwoDigits;

            case (int)eGame.Sinek:
                return 4400 + lastTwoDigits;
            case (int)eGame.GhalamSak:
                return 4400 + lastTwoDigits;
        }
        // Any game id not listed above falls through to 0, and the calling method still sends its
        // request with state 0; no exception is raised.
        return 0;
    }
    }
}
