using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Program.Tests.Start;
using ProgramStart;
using UnityEngine;
using Xunit;
using UObject = UnityEngine.Object;

namespace Program.Tests.Backgammon
{
    // G1-G2 from the start: offline from the info card's button and the room config; online through the room lobby, and as a late viewer through the running games.
    public sealed class BackgammonJobTests : StartSession
    {
        static backgamon_manager Head => backgamon_manager.head;

        // The player's way from the main menu to the table: the tile, the offline button, the room config's confirm.
        void OpenOffline()
        {
            GameStart.Tap(OpenGameCard("Backgammon").offlineButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelRoomConfig102), Frames));
            EngineHost.Step();
            GameStart.Tap(UObject.FindFirstObjectByType<RoomConfigPanel>().confirmButton.gameObject);
        }

        static string Board() => string.Join("|", Head.lines.Concat(Head.Die_lines).Concat(Head.Win_lines).Select(l => string.Join(",", l.nuts.Select(n => n.Index))));
        static bool Victory() => Head.panel_victory.gameObject.activeSelf;
        static bool Still() => !Head.Nut_Movementing && !Head.DiceManager.DicesAnimation.Any(a => a.gameObject.activeSelf);
        // A point the player may click: its checker button is shown and it holds one of the player's (white) checkers.
        static backgamon_line Clickable() => Head.lines.Concat(Head.Die_lines).FirstOrDefault(l => l.Click_Button.activeSelf && l.nuts.Count > 0 && l.nuts.Last().Mode == backgamon_manager.Nutmode.white);
        static void Press(GameObject go) => GameStart.Tap(go);

        [Fact]
        public void G1_offline_match_against_the_computer()
        {
            Boot(Serve());
            PlayToMainMenu();
            EngineHost.FixedStep = 0.05f;
            try
            {
                OpenOffline();
                backgamon_TestDice next = null;
                Assert.True(EngineHost.RunUntil(() => (next = UObject.FindFirstObjectByType<backgamon_TestDice>()) != null && Head && Head.Factor.nuts != null, Frames));
                int turns = 0, undos = 0, rolls = 0, hits = 0, entries = 0, onBar = 0, onMyBar = 0;
                bool botMoved = false;
                string before = null;
                // The developer panel sets every next roll, the computer's too, from a fixed list; the hits and the
                // entries from the bar are counted as they show on the board.
                int[][] script = { new[] { 3, 1 }, new[] { 6, 5 }, new[] { 4, 2 }, new[] { 6, 4 }, new[] { 5, 3 }, new[] { 2, 1 }, new[] { 6, 6 }, new[] { 5, 5 }, new[] { 4, 4 }, new[] { 3, 3 }, new[] { 6, 2 }, new[] { 5, 1 } };
                Func<bool> frame = () =>
                {
                    if (Head.dice_0 == -1)
                    {
                        next.Dice_0.text = script[rolls % script.Length][0].ToString();
                        next.Dice_1.text = script[rolls++ % script.Length][1].ToString();
                        Press(next.transform.Find("SetDicesButton").gameObject);
                    }
                    // Hits on either side; the player's entries from the bar.
                    int bar = Head.Die_lines.Sum(l => l.nuts.Count), mine = Head.Die_lines[0].nuts.Count;
                    if (bar > onBar) hits++;
                    if (mine < onMyBar) entries++;
                    onBar = bar;
                    onMyBar = mine;
                    return false;
                };
                bool Until(Func<bool> done, int frames) => EngineHost.RunUntil(() => frame() || done(), frames);
                while (true)
                {
                    Assert.True(Until(() => Victory() || Still() && Head.turn == 0 && Head.server.turn == 0 && Head.DiceManager.DiceButton.interactable && !Head.panel_Block.activeSelf, Frames * 4), "roll " + turns);
                    if (Victory()) break;
                    if (turns > 0 && Board() != before) botMoved = true;
                    // The developer panel's level button, on the player's first turn: the computer goes from Normal to Hard.
                    if (turns == 0)
                    {
                        Press(next.buttonBotDifficulty.gameObject);
                        Assert.Equal(BackgamonLogicBot.Difficulty.Hard, Head.server.players[1]._AiBot._difficulty);
                    }
                    Press(Head.DiceManager.DiceButton.gameObject);
                    turns++;
                    while (true)
                    {
                        backgamon_line line = null;
                        Assert.True(Until(() => Victory() || Still() && (Head.turn != 0 || (line = Clickable()) != null || Head.DiceManager.Button_Done.activeSelf), Frames), "move " + turns);
                        if (Victory() || Head.turn != 0) break;
                        if (line == null) { Press(Head.DiceManager.Button_Done); break; }
                        string board = Board();
                        Press(line.Click_Button);
                        Assert.NotEqual(board, Board());
                        if (undos == 0)
                        {
                            Assert.True(Until(Still, Frames));
                            Press(Head.DiceManager.Button_Undo);
                            Assert.True(Until(() => Still() && Board() == board, Frames));
                            undos++;
                        }
                    }
                    before = Board();
                }
                Assert.True(botMoved);
                // Whichever side starts, the list's rolls bring hits and the player's entry from the bar by a point click.
                Assert.True(hits > 0 && entries > 0, $"hits {hits}, entries {entries}");
                // The computer asked the engine the settings choose (wildbg); with no weights here it fell back to the rule bot.
                Assert.Contains(Head.server.players[1]._AiBot.logs, l => l.Contains("wildbg"));
                // The winner bore off all 15 and scored 1, 2 for a gammon or 3 for a backgammon; the panel says who won.
                int winner = Head.server.players[0].Score > 0 ? 0 : 1;
                Assert.Equal(15, Head.Win_lines[winner].nuts.Count);
                Assert.InRange(Head.server.players[winner].Score, 1, 3);
                Assert.Equal(Head.server.players[winner].Score.ToString(), Head.panel_victory.Winner_Score.text);
                Assert.Equal(winner == 0 ? "شما بردید" : "شما باختید", Head.panel_victory.StateText.text);
                // The in-game menu's exit, then the dialog's exit, goes back to the main menu.
                LeaveByMenuExit();
            }
            finally { EngineHost.FixedStep = 0; }
        }

        // G2: the test plays the game server's side over the socket (the stand-in only relays): its BackgamonLogic
        // answers the client's requests (1940, 1902, 1904, 1906, 1913) with the server's confirmations.
        long RoomId;
        int me;
        BackgamonLogic logic;

        void ServerSends(ObjectForSend.TodoEnum todo, BackGamonAction action)
        {
            action.RoomId = RoomId;
            var turn = new TurnObject { LengthTurnMiliSeconds = 60000, StartTurnDateTime = DateTime.UtcNow };
            var msg = new ObjectForSend { todoEnum = todo, stateEnum = new[] { ObjectForSend.StateEnum.Backgammon_InGame },
                objectData = new List<string> { Serializer.Serialize(action), Serializer.Serialize(turn) } };
            Task.Run(() => server.SendAsync(me, Serializer.Serialize(msg))).Wait();
        }

        // The board, turn, states, scores and dice the server's messages carry.
        BackGamonAction State()
        {
            var lines = logic.GetAllLinesData();
            return new BackGamonAction { Turn = logic.turn, BoardLines_Nuts_ListIndex = lines[0], WinLines_Nuts_ListIndex = lines[1], DeadLines_Nuts_ListIndex = lines[2],
                Player0State = (int)logic.players[0].state, Player1State = (int)logic.players[1].state, Player0Score = logic.players[0].Score,
                Player1Score = logic.players[1].Score, Dices_Data = logic.GetActiveDicesData(), DouveCoefficient = logic.Douve.Coefficient };
        }

        // The next message the client sent with this code (after the first `seen` ones).
        BackGamonAction ClientSent(ObjectForSend.TodoEnum todo, ref int seen)
        {
            List<ObjectForSend> sent = null;
            int n = seen;
            Assert.True(EngineHost.RunUntil(() => (sent = server.Received(me).Select(Serializer.Deserialize<ObjectForSend>).Where(o => o.todoEnum == todo).ToList()).Count > n, Frames), todo.ToString());
            return sent[seen++].objectData.Count > 0 ? Serializer.Deserialize<BackGamonAction>(sent[seen - 1].objectData[0]) : null;
        }

        // The server moves a checker and sends 1905: the board before the move and the move, which the client replays.
        void ServerMoves(int line, int dice)
        {
            BackGamonAction move = State();
            Assert.True(logic.dice_manager.MoveNut(dice, line));
            move.SelectedLineForClick = line;
            move.SelectedDiceIndex = dice;
            ServerSends(ObjectForSend.TodoEnum.Backgammon_ActionMoveConfirmFromServer, move);
            Assert.True(EngineHost.RunUntil(() => Still() && Board() == LogicBoard(), Frames), "move " + line);
        }

        string LogicBoard() => string.Join("|", new[] { logic.board_lines, logic.dead_lines, logic.win_lines }.SelectMany(g => g.Select(l => string.Join(",", l.nuts.Select(n => n.Index)))));

        // The player's way in: the room lobby from the room list (as the lobby's N6 does); a viewer watches a game another
        // player runs from the room list's running games (as N5 does). The scene is the one the code loads.
        void OpenOnline(bool viewer)
        {
            Boot(server ?? Serve());
            GameServer.Room running = null;
            if (viewer)
            {
                running = new GameServer.Room { Id = (int)server.State.NextId(), GameId = 7, OwnerId = (int)server.State.NewUser("device-first")["Id"], Started = true, StartedAt = DateTime.UtcNow,
                    Info = new System.Text.Json.Nodes.JsonObject { ["MaxPlayerNumber"] = 2, ["IsPrivate"] = false, ["IsQuickMatch"] = false, ["RoomLevel"] = 1, ["GameMode"] = 32, ["GameRound"] = 3, ["StarterChairNum"] = 0 } };
                foreach (int m in new[] { running.OwnerId, 901 })
                {
                    running.Members.Add(m); running.Chairs[m] = running.Members.Count - 1; running.Seated.Add(m); running.Ready.Add(m); running.Entered[m] = DateTime.UtcNow;
                }
                lock (server.State.Gate) server.State.Rooms[running.Id] = running;
            }
            PlayToMainMenu();
            me = SelvoroManager.Instance.userData.user.Id;
            var rooms = OpenRooms("Backgammon");
            if (!viewer)
            {
                // A room of three rounds (a quick match plays one, and doubling needs more), a bot in the other seat, ready.
                rooms.creteRoomButton.onClick.Invoke();
                EngineHost.Step();
                var config = UiManager.Instance.Panels.OfType<RoomConfigPanel>().First();
                config.roundNumberItemDropdown.value = config.roundNumberItemDropdown.options.FindIndex(o => o.text == "3");
                config.confirmButton.onClick.Invoke();
                PresentItem Seat(int chair) => UObject.FindObjectsByType<PresentItem>(FindObjectsSortMode.None).FirstOrDefault(i => i.gameObject.activeInHierarchy && i.room != null && i.ChairNumber == chair);
                Assert.True(EngineHost.RunUntil(() => Seat(0) && Seat(1), Frames));
                EngineHost.Step();
                Seat(0).isSeatPresentButton.onClick.Invoke();
                Assert.True(EngineHost.RunUntil(() => Seat(0).present?.UserId == me && Seat(0).present.IsSeat == true, Frames));
                Seat(1).addBotButton.onClick.Invoke();
                Assert.True(EngineHost.RunUntil(() => Seat(1).present?.UserId == 901, Frames));
                Seat(0).isReadyButton.onClick.Invoke();
            }
            else
            {
                // The running games, the room's row, then the confirm to watch.
                rooms.runningGameButton.onClick.Invoke();
                RoomItem item = null;
                Assert.True(EngineHost.RunUntil(() => (item = UObject.FindObjectsByType<RoomItem>(FindObjectsSortMode.None).FirstOrDefault(i => i.gameObject.activeInHierarchy && i.name == "Room: " + running.Id)) != null, Frames));
                EngineHost.Step();
                item.roomItemButton.onClick.Invoke();
                var enter = UiManager.Instance.Panels.OfType<PanelEnterRunningGame>().First();
                Assert.True(enter.gameObject.activeSelf);
                EngineHost.Step();
                enter.runningGameEnterConfirmButton.onClick.Invoke();
            }
            Assert.True(EngineHost.RunUntil(() => Head && Head.nuts.Count == 30, Frames));
            RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
        }

        [Fact]
        public void G2_online_match_as_a_player_with_doubling_then_as_a_late_viewer()
        {
            logic = new BackgamonLogic(3);
            logic.turn = 1;
            logic.SetTurn();
            OpenOnline(false);
            int ready = 0, rolls = 0, moves = 0, dones = 0, offers = 0, rejects = 0;
            ClientSent(ObjectForSend.TodoEnum.Backgammon_ReadyFromClient, ref ready);
            ServerSends(ObjectForSend.TodoEnum.Backgammon_StartGameFromServer, State());
            Assert.True(EngineHost.RunUntil(() => Still() && Head.DiceManager.DiceButton.interactable && !Head.panel_Block.activeSelf, Frames));

            // My turn: roll 3-1, click the points, Done.
            Press(Head.DiceManager.DiceButton.gameObject);
            ClientSent(ObjectForSend.TodoEnum.Backgammon_ActionTakeDiceFromClient, ref rolls);
            Assert.True(logic.dice_manager.ClickDice(0, 3, 1));
            ServerSends(ObjectForSend.TodoEnum.Backgammon_ActionTakeDiceConfirmFromServer, new BackGamonAction { DiceValue0 = 3, DiceValue1 = 1 }.With(State()));
            while (logic.dice_manager.Active_Dices.Count > 0)
            {
                backgamon_line line = null;
                Assert.True(EngineHost.RunUntil(() => Still() && (line = Clickable()) != null, Frames));
                Press(line.Click_Button);
                BackGamonAction asked = ClientSent(ObjectForSend.TodoEnum.Backgammon_ActionMoveFromClient, ref moves);
                Assert.Equal(line.index, asked.SelectedLineForClick);
                ServerMoves(asked.SelectedLineForClick.Value, asked.SelectedDiceIndex.Value);
            }
            Assert.True(EngineHost.RunUntil(() => Still() && Head.DiceManager.Button_Done.activeSelf, Frames));
            // The dice's confirm hid the doubling button, and its stake text with it.
            Assert.False(Head.panel_douve.Coefficient_btn_text.gameObject.activeInHierarchy);
            Press(Head.DiceManager.Button_Done);
            ClientSent(ObjectForSend.TodoEnum.Backgammon_DoneFromClient, ref dones);
            Assert.True(logic.dice_manager.ClickDone(0));
            ServerSends(ObjectForSend.TodoEnum.Backgammon_DoneConfirmFromServer, State());
            Assert.True(EngineHost.RunUntil(() => Head.turn == 1 && !Head.DiceManager.DiceButton.interactable, Frames));

            // The other player's turn, as the server reports it: 6-5, moved by the rule bot.
            Assert.True(logic.dice_manager.ClickDice(1, 6, 5));
            ServerSends(ObjectForSend.TodoEnum.Backgammon_ActionTakeDiceConfirmFromServer, new BackGamonAction { DiceValue0 = 6, DiceValue1 = 5 }.With(State()));
            Assert.True(EngineHost.RunUntil(() => Still() && Head.DiceManager.Active_Dices.Count == 2, Frames));
            while (logic.dice_manager.Active_Dices.Count > 0)
            {
                int line = logic.players[1].bot._Bot_ClickLine();
                ServerMoves(line, logic.players[1].bot.SelectedDiceIndex);
            }
            Assert.True(logic.dice_manager.ClickDone(1));
            ServerSends(ObjectForSend.TodoEnum.Backgammon_DoneConfirmFromServer, State());
            Assert.True(EngineHost.RunUntil(() => Head.turn == 0 && Head.DiceManager.DiceButton.interactable && Head.panel_douve.Douve_btn.activeSelf, Frames));

            // I offer a double; the other player accepts (1914, 1917): the stake is 2 and the cube goes to them.
            Press(Head.panel_douve.Douve_btn);
            Press(Head.panel_douve.Panel_Applicant_btn_0);
            ClientSent(ObjectForSend.TodoEnum.Backgammon_PlayerDouveRequest, ref offers);
            ServerSends(ObjectForSend.TodoEnum.Backgammon_GetDouveRequest, new BackGamonAction { DouveTurn = 0, DouveCoefficient = 1 }.With(State()));
            logic.Douve.Coefficient = 2;
            ServerSends(ObjectForSend.TodoEnum.Backgammon_GetAcceptDouveRequest, new BackGamonAction { DouveTurn = 1 }.With(State()));
            Assert.True(EngineHost.RunUntil(() => Head.panel_douve.Coefficient == 2 && Head.players[1].Douve.activeSelf, Frames));
            // The offer's dialogs have closed with their buttons and texts.
            backgamon_Douve d = Head.panel_douve;
            Assert.DoesNotContain(new[] { d.Panel_Applicant_btn_0, d.Panel_Applicant_btn_1, d.Coefficient_text_Applicant.gameObject, d.Coefficient_text_Answerer.gameObject }, o => o.activeInHierarchy);
            // They offer it back; I reject it.
            ServerSends(ObjectForSend.TodoEnum.Backgammon_GetDouveRequest, new BackGamonAction { DouveTurn = 1 }.With(State()));
            Assert.True(EngineHost.RunUntil(() => Head.panel_douve.Panel_Answerer.activeSelf, Frames));
            Press(Head.panel_douve.Panel_Answerer.transform.Find("RejectButton").gameObject);
            ClientSent(ObjectForSend.TodoEnum.Backgammon_PlayerRejectDouve, ref rejects);

            // A viewer who comes in now is synced from the full state (1911): board, turn, stake; each checker knows its point.
            GameStart.Unload();
            OpenOnline(true);
            Assert.True(EngineHost.RunUntil(() => Head && Head.Veiwer && Head.Panel_game.activeSelf && Head.nuts.Count == 30, Frames));
            ServerSends(ObjectForSend.TodoEnum.Backgammon_AllGameDataFromServer, State());
            Assert.True(EngineHost.RunUntil(() => Board() == LogicBoard(), Frames));
            Assert.Equal(0, Head.turn);
            Assert.Equal(2, Head.panel_douve.Coefficient);
            Assert.True(Head.panel_Block.activeSelf);
            Assert.All(Head.nuts, n => Assert.Contains(n, n.MyLine.nuts));
        }

    }

    static class ActionMerge
    {
        // The state's fields under the message's own ones.
        public static BackGamonAction With(this BackGamonAction own, BackGamonAction state)
        {
            foreach (var f in typeof(BackGamonAction).GetFields())
                if (f.GetValue(own) == null) f.SetValue(own, f.GetValue(state));
            return own;
        }
    }
}
