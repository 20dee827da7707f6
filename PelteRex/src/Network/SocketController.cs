using System;
using System.Collections.Generic;
using Network;

namespace Network
{
    public class SocketController
    {
        #region Inbound Methods
        
        /// <summary>
        /// Requests by game id alone, so both payload lists go out empty and the server has only
        /// the action and state to work with. The action sent is GetRoomPeresentUserViewer, paired
        /// with suffix 2, so for game 9 the state is 1400 + 2 = 1402.
        /// </summary>
        public void GetRunningGameRoom(int gameId)
        {
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.GetRoomPeresentUserViewer,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(gameId, 2)
                },
                objectDataType = new List<string>(),
                objectData = new List<string>()
            };

            // Any return value of Send is ignored, and nothing here waits for or inspects a reply.
            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Sends the serialized room under the GetRunningGameRoom action with suffix 2, so a room
        /// whose GameId is 3 gives state 1602.
        /// </summary>
        public void GetRunningGameRoom(Room room)
        {
            var json = Serializer.Serialize(room);
            // If serialization yields null or an empty string, the method returns without sending
            // anything, and the void signature gives the caller no sign that the request was
            // dropped.
            if (string.IsNullOrEmpty(json)) return;

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.GetRunningGameRoom,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 2)
                },
                objectDataType = new List<string> { room.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Uses the same empty-payload shape as the id-only running-game lookup, but with the
        /// GetRoomPeresentUser action and suffix 1, so game 2 gives state 1201.
        /// </summary>
        public void GetRoom(int gameId)
        {
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.GetRoomPeresentUser,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(gameId, 1)
                },
                objectDataType = new List<string>(),
                objectData = new List<string>()
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Unlike GetRoom(int), this overload sends the GetRunningGameRoom action, the same action
        /// as GetRunningGameRoom(Room). The two Room overloads differ only in the suffix: 1 here
        /// and 2 there.
        /// </summary>
        public void GetRoom(Room room)
        {
            var json = Serializer.Serialize(room);
            // A null or empty serialization result ends the call silently, as in the other Room
            // overload.
            if (string.IsNullOrEmpty(json)) return;

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.GetRunningGameRoom,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { room.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Sends two payloads in one request under the CreateRoom action: the room, and a Present
        /// for the current user.
        /// </summary>
        public void CreateRoom(Room room)
        {
            // removeCreator is another reference to the same Room object, so the Id and
            // CreatorUser changes below stay visible on the caller's room after this method
            // returns.
            var removeCreator = room;
            // The Present is built before the null check, so even a null room still reads
            // SelvoroManager.Instance.userData.user.Id before the method returns. It starts
            // unseated and not ready, with ChairNumber 255, the same value CreatePresent uses, and
            // no RoomId is set on it.
            var present = new Present
            {
                IsSeat = false,
                IsReady = false,
                ChairNumber = 255,
                UserId = SelvoroManager.Instance.userData.user.Id,
            };
            
            // A null room ends the call with nothing sent.
            if (removeCreator==null) return;
            // Id is reset to 0 and CreatorUser is cleared before serializing, so the JSON carries
            // neither of the caller's values.
            removeCreator.Id = 0;
            removeCreator.CreatorUser = null;
            
            var json = Serializer.Serialize(removeCreator);
            var jsonPresent = Serializer.Serialize(present);

            // The list order is fixed with Room first and Present second, and each type name sits
            // at the same index as its JSON.
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.CreateRoom,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { removeCreator.GetType().Name,present.GetType().Name },
                objectData = new List<string> { json,jsonPresent }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Adds the current user to an existing room. The Present takes RoomId from room.Id and
        /// gets the same unseated, not-ready defaults as in CreateRoom, including ChairNumber 255.
        /// </summary>
        public void CreatePresent(Room room)
        {
            var present = new Present
            {
                IsSeat = false,
                IsReady = false,
                RoomId = room.Id,
                ChairNumber = 255,
                UserId = SelvoroManager.Instance.userData.user.Id
            };

            var jsonPresent = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.CreatePresent,
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { jsonPresent }
            };

            SocketService.Instance.Send(sendObject,true);
        }

        /// <summary>
        /// Serializes the caller's Present exactly as given under the PresentSeatTrue action, so
        /// whatever seat fields it holds go out unchanged.
        /// </summary>
        public void PresentSeatDown(Room room, Present present)
        {
            var json = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.PresentSeatTrue,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Mirrors PresentSeatDown but uses the PresentSeatFalse action; room is read only for
        /// room.GameId, to build the state.
        /// </summary>
        public void PresentSeatUp(Room room, Present present)
        {
            var json = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.PresentSeatFalse,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Sends the given Present unchanged under PresentReadyTrue, and like the seat methods it
        /// reads only room.GameId from the room.
        /// </summary>
        public void PresentReady(Room room, Present present)
        {
            var json = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.PresentReadyTrue,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Counterpart of PresentReady, sent under PresentReadyFalse. A null room or present throws
        /// when room.GameId or present.GetType() is reached.
        /// </summary>
        public void PresentNotReady(Room room, Present present)
        {
            var json = Serializer.Serialize(present);
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.PresentReadyFalse,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        //Admin
        public void AddBot(Room room, Present present,int userId)
        {
            // Sends two payloads, the Present and the target user id, under AdminSitRobot. The id
            // is serialized on its own and tagged with the literal type name "int" rather than a
            // GetType name.
            var json = Serializer.Serialize(present);
            var jsonUserId = Serializer.Serialize(userId);
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.AdminSitRobot,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name,"int" },
                objectData = new List<string> { json,jsonUserId }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        //Admin
        public void RemoveBot(Room room, Present present,int userId)
        {
            // Uses the same two-payload shape as AddBot, Present first and then the "int" user id,
            // but under the AdminGetUpRobot action.
            var json = Serializer.Serialize(present);
            var jsonUserId = Serializer.Serialize(userId);
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.AdminGetUpRobot,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name,"int" },
                objectData = new List<string> { json ,jsonUserId}
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        //Admin
        public void FillFulBot(Room room, Present present)
        {
            // Sends only the Present, with no user id, under the FillFullRobot action.
            var json = Serializer.Serialize(present);
            
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.FillFullRobot,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }

        /// <summary>
        /// present is optional. When it is omitted, a minimal Present for the current user in this
        /// room is built, holding only RoomId and UserId, and sent under PeresentExitRoom.
        /// </summary>
        public void ExitRoom(Room room, Present present = null)
        {
            if (present==null)
            {
                present = new Present
                {
                    RoomId = room.Id,
                    UserId = SelvoroManager.Instance.userData.user.Id
                };
            }
            
            var json = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.PeresentExitRoom,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Builds the same request as QuickMatch and differs only in setting IsLottery = true on
        /// the Present. Both send QuickMatchRequest with the room payload first and the Present
        /// second.
        /// </summary>
        public void QuickMatchWithLottery(Game game,int chestId=0)
        {
            // The room comes from CreateRoom(game), and ChestId is 0 when the caller passes no
            // chest.
            var room = new Room().CreateRoom(game);
            room.ChestId = chestId;
            
            var present = new Present
            {
                UserId = SelvoroManager.Instance.userData.user.Id,
                IsLottery = true
            };
            
            // ObjectForSend starts empty here, and its fields are assigned one by one after the
            // switch rather than in an initializer.
            var sendObject = new ObjectForSend();

            switch (game.Id)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
                
                case 9:
                    break;
                case 10:
                    break;
                case 11:
                    break;
                case 12:
                    break;
                case 13:
                    break;
                case 14:
                    break;
                case 15:
                    break;
                case 16:
                    break;
                case 17:
                    break;
                case 18:
                    break;

                case 19:
                    break;
                case 20:
                    break;
                case 21:
                    break;
                case 22:
                    break;
                
                case 23:
                    break;
                case 24:
                    break;

                case 25:
                    break;
                case 26:
                    break;
                case 27:
                    break;
                case 28:
                    break;
                
                case 29:
                    break;
                case 30:
                    break;
                case 31:
                    break;
                case 32:
                    break;

                case 33:
                    break;
                case 34:
                    break;
            }

            // The serialized room carries the ChestId set above, so the chest choice reaches the
            // server only through the room payload.
            var json = Serializer.Serialize(room);
            var jsonPresent = Serializer.Serialize(present);

            sendObject.sendDateTime = DateTime.UtcNow;
            sendObject.todoEnum = ObjectForSend.TodoEnum.QuickMatchRequest;
            // The state is derived from game.Id rather than from room.GameId, so game 33 with
            // suffix 1 gives 4401.
            sendObject.state = new[]
            {
                GenerateStateFromGameIdAndLastTwoDigits(game.Id, 1)
            };
            sendObject.objectDataType = new List<string> { room.GetType().Name,present.GetType().Name };
            sendObject.objectData = new List<string> { json,jsonPresent };

            SocketService.Instance.Send(sendObject,true);
        } 
        
        /// <summary>
        /// Builds a QuickMatchRequest whose Present holds only UserId, with no RoomId and no
        /// lottery flag. The room travels as a separate payload alongside it.
        /// </summary>
        public void QuickMatch(Game game,int chestId=0)
        {
            var room = new Room().CreateRoom(game);
            room.ChestId = chestId;
            
            var present = new Present
            {
                UserId = SelvoroManager.Instance.userData.user.Id,
            };
            
            // As in the lottery variant, the request object is filled field by field after the
            // switch.
            var sendObject = new ObjectForSend();

            switch (game.Id)
            {
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
                
                case 9:
                    break;
                case 10:
                    break;
                case 11:
                    break;
                case 12:
                    break;
                case 13:
                    break;
                case 14:
                    break;
                case 15:
                    break;
                case 16:
                    break;
                case 17:
                    break;
                case 18:
                    break;

                case 19:
                    break;
                case 20:
                    break;
                case 21:
                    break;
                case 22:
                    break;
                
                case 23:
                    break;
                case 24:
                    break;

                case 25:
                    break;
                case 26:
                    break;
                case 27:
                    break;
                case 28:
                    break;
                
                case 29:
                    break;
                case 30:
                    break;
                case 31:
                    break;
                case 32:
                    break;

                case 33:
                    break;
                case 34:
                    break;
            }

            var json = Serializer.Serialize(room);
            var jsonPresent = Serializer.Serialize(present);

            sendObject.sendDateTime = DateTime.UtcNow;
            sendObject.todoEnum = ObjectForSend.TodoEnum.QuickMatchRequest;
            sendObject.state = new[]
            {
                GenerateStateFromGameIdAndLastTwoDigits(game.Id, 1)
            };
            sendObject.objectDataType = new List<string> { room.GetType().Name,present.GetType().Name };
            sendObject.objectData = new List<string> { json ,jsonPresent};

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Sends the given Present under CancelQuickMatchRequest, with the state taken from game.Id
        /// as in the match requests. A cancel for game 5 therefore carries 1801, the same state as
        /// a QuickMatch for game 5.
        /// </summary>
        public void QuickMatchCancel(Game game, Present present)
        {
            var json = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                todoEnum = ObjectForSend.TodoEnum.CancelQuickMatchRequest,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(game.Id, 1)
                },
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { json }
            };
            
            if (sendObject != null) { SocketService.Instance.Send(sendObject,true); }
        }


        #endregion

        #region Viewer Inbound Methods
        //Viewer
        public void JoinRunningGameAsViewer(Room room)
        {
            // Builds a Present with only RoomId and UserId and sends it under EnterViewerPresent,
            // so no seat, chair or ready fields are set for the viewer.
            var present = new Present
            {
                RoomId = room.Id,
                UserId = SelvoroManager.Instance.userData.user.Id,
            };
            
            var jsonPresent = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.EnterViewerPresent,
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { jsonPresent }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Mirrors JoinRunningGameAsViewer under ExitViewerPresent, using the same minimal Present
        /// shape for leaving as for entering.
        /// </summary>
        public void ExitRoomAsViewer(Room room)
        {
            var present = new Present
            {
                RoomId = room.Id,
                UserId = SelvoroManager.Instance.userData.user.Id,
            };
            
            var jsonPresent = Serializer.Serialize(present);

            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.ExitViewerPresent,
                objectDataType = new List<string> { present.GetType().Name },
                objectData = new List<string> { jsonPresent }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        #endregion
        
        #region chat inbound

        /// <summary>
        /// Stickers and chat use suffix 10, so a room whose GameId is 1 gives state 1210 rather
        /// than the 1201 used by room requests.
        /// </summary>
        public void StickerAction(StickerAction stickerAction, Room room)
        {
            var json = Serializer.Serialize(stickerAction);


            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 10)
                },
                todoEnum = ObjectForSend.TodoEnum.GamesSticker,
                objectDataType = new List<string> { stickerAction.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Tags the outgoing chat message with this room and sends it under AddMessage, using the
        /// same suffix-10 state as stickers.
        /// </summary>
        public void ChatInGameAction(Message message, Room room)
        {
            // Overwrites RoomId on the caller's Message object before serializing, so any RoomId
            // the caller set is replaced and the change persists after the call.
            message.RoomId = room.Id;
            var json = Serializer.Serialize(message);


            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 10)
                },
                todoEnum = ObjectForSend.TodoEnum.AddMessage,
                objectDataType = new List<string> { message.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }

        #endregion
        
        #region stream inbound
        
        /// <summary>
        /// Room-level stream requests wrap the room id in a fresh StreamModel. Only roomId is set,
        /// and every other field keeps whatever default StreamModel gives it.
        /// </summary>
        public void GetStreamRoom(Room room)
        {
            var streamModel = new StreamModel();
            streamModel.roomId = room.Id;
            var json = Serializer.Serialize(streamModel);
        
        
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.GetStreamRoom,
                objectDataType = new List<string> { streamModel.GetType().Name },
                objectData = new List<string> { json }
            };
        
            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Sends the same single-field StreamModel as GetStreamRoom, but under JoinStreamRoom.
        /// </summary>
        public void JoinStreamRoom(Room room)
        {
            var streamModel = new StreamModel();
            streamModel.roomId = room.Id;
            var json = Serializer.Serialize(streamModel);
        
        
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.JoinStreamRoom,
                objectDataType = new List<string> { streamModel.GetType().Name },
                objectData = new List<string> { json }
            };
        
            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Uses the same shape again under LeftStreamRoom, so the three room-level stream calls
        /// differ only in their action.
        /// </summary>
        public void LeftStreamRoom(Room room)
        {
            var streamModel = new StreamModel();
            streamModel.roomId = room.Id;
            var json = Serializer.Serialize(streamModel);
        
        
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.LeftStreamRoom,
                objectDataType = new List<string> { streamModel.GetType().Name },
                objectData = new List<string> { json }
            };
        
            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Offer, answer and candidate calls forward a StreamModel built by the caller instead of
        /// creating one, and room supplies only the game id for the state.
        /// </summary>
        public void SendStreamOffer(StreamModel streamModel, Room room)
        {
            var json = Serializer.Serialize(streamModel);


            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.HandleStreamOffer,
                objectDataType = new List<string> { streamModel.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Works like SendStreamOffer but sends the action HandleStreamAnswer.
        /// </summary>
        public void SendStreamAnswer(StreamModel streamModel, Room room)
        {
            var json = Serializer.Serialize(streamModel);


            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.HandleStreamAnswer,
                objectDataType = new List<string> { streamModel.GetType().Name },
                objectData = new List<string> { json }
            };

            SocketService.Instance.Send(sendObject,true);
        }
        
        /// <summary>
        /// Here the payload lists are not set in the initializer. The model goes through addData
        /// instead, whereas every other method in this class serializes and fills objectDataType
        /// and objectData itself.
        /// </summary>
        public void SendStreamCandidate(StreamModel streamModel, Room room)
        {
            var sendObject = new ObjectForSend
            {
                sendDateTime = DateTime.UtcNow,
                state = new[]
                {
                    GenerateStateFromGameIdAndLastTwoDigits(room.GameId, 1)
                },
                todoEnum = ObjectForSend.TodoEnum.HandleStreamCandidate
            };
            sendObject.addData(streamModel);
            SocketService.Instance.Send(sendObject,true);
        }
        
        #endregion
        #region Final
        
        /// <summary>
        /// Builds the state code the server routes on: the game type's base, a multiple of 200,
        /// plus a request-kind suffix. Game ids come in pairs sharing one base, so 1 and 2 both
        /// give 1200 + suffix; with suffix 1 the result is 1201, with 10 it is 1210. Any id outside
        /// 1-34, including 0, yields 0.
        /// </summary>
        private int GenerateStateFromGameIdAndLastTwoDigits(int gameId, int lastTwoDigits)
        {
            // Bases are not ordered by id: 9 and 10 map to 1400, which falls between the 1200 of
            // ids 1 and 2 and the 1600 of ids 3 and 4. The base therefore has to be looked up and
            // cannot be computed from the id with a formula.
            switch (gameId)
            {
                case 1: return 1200 + lastTwoDigits;
                case 2: return 1200 + lastTwoDigits;
                case 3: return 1600 + lastTwoDigits;
                case 4: return 1600 + lastTwoDigits;
                case 5: return 1800 + lastTwoDigits;
                case 6: return 1800 + lastTwoDigits;
                case 7: return 2000 + lastTwoDigits;
                case 8: return 2000 + lastTwoDigits;
                case 9: return 1400 + lastTwoDigits;
                case 10: return 1400 + lastTwoDigits;
                case 11: return 2200 + lastTwoDigits;
                case 12: return 2200 + lastTwoDigits;
                case 13: return 2400 + lastTwoDigits;
                case 14: return 2400 + lastTwoDigits;
                case 15: return 2600 + lastTwoDigits;
                case 16: return 2600 + lastTwoDigits;
                case 17: return 2800 + lastTwoDigits;
                case 18: return 2800 + lastTwoDigits;
                case 19: return 3000 + lastTwoDigits;
                case 20: return 3000 + lastTwoDigits;
                case 21: return 3200 + lastTwoDigits;
                case 22: return 3200 + lastTwoDigits;
                case 23: return 3400 + lastTwoDigits;
                case 24: return 3400 + lastTwoDigits;
                case 25: return 3600 + lastTwoDigits;
                case 26: return 3600 + lastTwoDigits;
                case 27: return 3800 + lastTwoDigits;
                case 28: return 3800 + lastTwoDigits;
                case 29: return 4000 + lastTwoDigits;
                case 30: return 4000 + lastTwoDigits;
                case 31: return 4200 + lastTwoDigits;
                case 32: return 4200 + lastTwoDigits;
                case 33: return 4400 + lastTwoDigits;
                case 34: return 4400 + lastTwoDigits;
                // The suffix is dropped along with the base, so an unknown game id gives the same
                // state 0 for every request kind.
                default: return 0;
            }
        }

        #endregion
    }

    
    /// <summary>
    /// Immutable value that pairs a ReliableDropReason with a count. Both properties are get-only
    /// and are set only in the constructor.
    /// </summary>
    public readonly struct ReliableDropReport
    {
        public ReliableDropReason Reason { get; }
        /// <summary>
        /// Count is a plain int with no range check, so the constructor stores zero or negative
        /// values as given.
        /// </summary>
        public int Count { get; }
        public ReliableDropReport(ReliableDropReason reason, int count)
        {
            Reason = reason;
            Count = count;
        }
    }
}
