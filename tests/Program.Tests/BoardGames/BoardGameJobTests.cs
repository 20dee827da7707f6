using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Program.Tests.Start;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.BoardGames
{
    // G11-G14 from the start, as the player plays them: the game's tile on the main menu, its info card's
    // offline button, the room config's confirm, then the match in the scene the start builds.
    public sealed class BoardGameJobTests : StartSession
    {
        public override void Dispose()
        {
            EngineHost.FixedStep = 0f;
            base.Dispose();
        }

        static T Panel<T>() where T : PanelBase => UiManager.Instance.Panels.OfType<T>().First();

        // The game's info card from its main-menu tile, its offline button, the room config's confirm (optionally
        // choosing the number of players first).
        void OpenOffline(string game, int players = 0)
        {
            OpenGameCard(game).offlineButton.onClick.Invoke();
            RoomConfigPanel config = null;
            Assert.True(EngineHost.RunUntil(() => (config = Panel<RoomConfigPanel>()).isActiveAndEnabled, Frames));
            EngineHost.Step();
            if (players > 0)
                config.maxPlayerNumberItemDropdown.value = config.maxPlayerNumberItemDropdown.options.FindIndex(o => o.text == players.ToString());
            config.confirmButton.onClick.Invoke();
        }

        // What the lobby leaves when an online match starts (PresentRoomPanel.cs:307-319): the online game and its
        // room with the player at chair 0 and a second user at chair 1, then the game's scene loads by name.
        Room OpenOnline(string game, bool ready = true, int seats = 2)
        {
            User me = SelvoroManager.Instance.userData.user;
            var room = new Room { Id = 77, GameRound = 1, StarterChairNum = 0, MaxPlayerNumber = 4, Presents = new List<Present>
            {
                new Present { Id = 1, RoomId = 77, UserId = me.Id, ChairNumber = 0, IsSeat = true, IsReady = ready, user = me }
            } };
            for (int i = 1; i < seats; i++)
                room.Presents.Add(new Present { Id = 1 + i, RoomId = 77, UserId = 900 + i, ChairNumber = (byte)i, IsSeat = true, IsReady = true, user = new User { Id = 900 + i, Name = "Bot" + i } });
            Game online = SelvoroManager.Instance.userData.ServerGames.First(g => g.Name == game && g.GameMode == 32);
            online.room = room;
            SelvoroManager.Instance.gamesManager.ActiveGame = online;
            SelvoroManager.Instance.gamesManager.ActiveRoom = room;
            SelvoroManager.Instance.SceneManage.loadScene(game, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            return room;
        }

        // A tap on a cell, a piece or the dice: the Button the scene gives it.
        static void Press(Component target) => target.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        // The player's chair in the room the client holds.
        static byte Chair(Room room) => room.Presents.First(p => p.UserId == SelvoroManager.Instance.userData.user.Id).ChairNumber.Value;

        // The game server's side of a match: a message to the player, sent from off the loop's thread.
        void ServerSends(int todo, int state, params object[] data)
        {
            string json = JsonConvert.SerializeObject(new { state = new[] { state }, todo, objectDataType = data.Select(d => d.GetType().Name),
                objectData = data.Select(d => Serializer.Serialize(d)) });
            Task.Run(() => server.SendAsync(SelvoroManager.Instance.userData.user.Id, json)).Wait();
        }

        bool ClientSent(int todo) => server.Received(SelvoroManager.Instance.userData.user.Id).Any(m => m.Contains("\"todo\":" + todo + ","));

        static TurnObject Turn(byte chair) => new TurnObject { chairNumber = chair, StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 10000 };

        [Fact]
        public void G11_dooz_online_as_a_player_to_the_result()
        {
            Boot(Serve());
            PlayToMainMenu();
            Room room = QuickMatch("Dooz");
            byte me = Chair(room), other = (byte)(1 - me);
            Assert.True(EngineHost.RunUntil(() => ClientSent(1140), Frames));
            TikTokToeManager m = TikTokToeManager.head;
            ServerSends(1101, 1210, new TicTacToeAction { RoomId = room.Id, FinishMatch = 2, Turn = me }, Turn(me));
            Assert.True(EngineHost.RunUntil(() => !m.TurnPanel.gameObject.activeSelf, Frames));
            Press(m.cells[4]);
            Assert.True(EngineHost.RunUntil(() => ClientSent(1104), Frames));
            // The server confirms the player's move (its mark at 4) and then the other player's (at 0); each chair's cells.
            List<byte> Board(params (int cell, byte mark)[] marks) => Enumerable.Range(0, 9).Select(c => marks.Where(k => k.cell == c).Select(k => k.mark).DefaultIfEmpty((byte)2).First()).ToList();
            List<byte> Of(byte chair, params (int cell, byte mark)[] marks) => marks.Where(k => k.mark == chair).Select(k => (byte)k.cell).ToList();
            var mine = (4, me); var theirs = (0, other);
            ServerSends(1105, 1210, new TicTacToeAction { RoomId = room.Id, CellIndex = 4, Turn = other, Cells = Board(mine),
                Player1Cells = Of(0, mine), Player2Cells = Of(1, mine) }, Turn(other));
            ServerSends(1105, 1210, new TicTacToeAction { RoomId = room.Id, CellIndex = 0, Turn = me, Cells = Board(mine, theirs),
                Player1Cells = Of(0, mine, theirs), Player2Cells = Of(1, mine, theirs) }, Turn(me));
            Assert.True(EngineHost.RunUntil(() => m.cellsvalue[0] == other && m.Turn == m.Myplayer.playermode, Frames));
            Assert.Equal(Board(mine, theirs), m.cellsvalue);
            ServerSends(1106, 1210, new TicTacToeAction { RoomId = room.Id, CellIndex = 8, FinishGame = me, Player1Score = 1, WinArrow = 6 }, Turn(me),
                new List<GameResult> { new GameResult { RoomId = room.Id, UserId = SelvoroManager.Instance.userData.user.Id, StandingPriority = 1 } });
            Assert.True(EngineHost.RunUntil(() => m.VectoryPanel.activeSelf, Frames));
            Assert.Equal("شما بردید", m.vectory.StateText.text);
            // The first scene's result popup takes the player's result once the result's exit is back on the menu.
            GameStart.Tap(m.vectory.ExitBTN);
            Assert.True(EngineHost.RunUntil(() => Logged("GameReward:Start"), Frames));
        }

        [Fact]
        public void G11_dooz_online_as_a_viewer_follows_the_servers_board()
        {
            Boot(Serve());
            PlayToMainMenu();
            Room room = WatchRunning("Dooz");
            Assert.True(EngineHost.RunUntil(() => ClientSent(1121), Frames));
            TikTokToeManager m = TikTokToeManager.head;
            Assert.True(m.ClientViewer && m.PanelBlocker.activeSelf);
            ServerSends(1121, 1210, new TicTacToeAction { RoomId = room.Id, Turn = 1, Player1Score = 1, Player1Cells = new List<byte> { 4, 2 },
                Player2Cells = new List<byte> { 0 } }, Turn(1));
            Assert.True(EngineHost.RunUntil(() => m.cellsvalue[0] == 1, Frames));
            Assert.Equal(new byte[] { 1, 2, 0, 2, 0, 2, 2, 2, 2 }, m.cellsvalue);
            Assert.Equal(TikTokToeLogic.mode.X, m.Turn);
            Assert.False(ClientSent(1140));
        }

        [Fact]
        public void G11_dooz_offline_against_the_bot_to_the_match_result()
        {
            Boot(Serve());
            PlayToMainMenu();
            OpenOffline("Dooz");
            EngineHost.FixedStep = 0.1f;
            TikTokToeManager m = null;
            Assert.True(EngineHost.RunUntil(() => (m = TikTokToeManager.head) != null && m.Turn != TikTokToeLogic.mode.none, Frames));
            Assert.Equal(2, SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Count);
            // The player (O) takes a free cell at random whenever it is its turn and the board is not blocked;
            // the bot (X) answers; one round decides the match.
            bool Ended() => m.OfflineLogic.FinishGame != 2;
            int moves = 0;
            var random = new System.Random(7);
            while (!Ended() && moves < 300)
            {
                Assert.True(EngineHost.RunUntil(() => Ended() || m.Turn == TikTokToeLogic.mode.O && !m.TableBlocker.activeSelf
                    && !m.TurnPanel.gameObject.activeSelf, Frames));
                if (Ended()) break;
                var board = m.OfflineLogic.Cells;
                var free = Enumerable.Range(0, 9).Where(c => board[c] == 2).ToList();
                int pick = free[random.Next(free.Count)];
                Press(m.cells[pick]);
                moves++;
                EngineHost.RunUntil(() => Ended() || m.Turn != TikTokToeLogic.mode.O, 30);
            }
            Assert.True(Ended());
            Assert.True(EngineHost.RunUntil(() => m.VectoryPanel.activeSelf && m.vectory.ExitBTN.activeSelf, Frames));
            Assert.Equal(m.OfflineLogic.FinishGame == 0 ? "شما بردید" : "شما باختید", m.vectory.StateText.text);
            // The result's exit leaves the game for the main menu.
            Press(m.vectory.ExitBTN.transform);
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
        }

        [Fact]
        public void G12_mensch_offline_against_a_bot_to_the_ranking()
        {
            Boot(Serve());
            PlayToMainMenu();
            OpenOffline("Mensch", players: 2);
            EngineHost.FixedStep = 0.1f;
            MenschManager m = null;
            Assert.True(EngineHost.RunUntil(() => (m = MenschManager.head) != null && m.GamePanel.activeSelf, Frames));
            Assert.Equal(2, m.logic.players.Count);
            Assert.True(m.players[1].Offline_Bot);
            // The player rolls when the dice is theirs and moves the first nut it lets move; the bot plays its seat.
            for (int step = 0; step < 20000 && !m.VictoryPanel.finishgame; step++)
            {
                if (m.Turn == 0 && m.Dice.DiceValue == 0 && !m.Dice.DiceBlocker.activeSelf) Press(m.Dice);
                else if (m.Turn == 0 && m.players[0].Nuts.Find(n => n.CanMove) is MenschNut nut) Press(nut);
                EngineHost.Step();
            }
            Assert.True(m.VictoryPanel.finishgame && m.logic.FinishGame && m.VictoryPanel.gameObject.activeSelf);
            // The board shows where the rules put every nut: on its path, or at its start after a capture.
            foreach (MenschLogicNut n in m.logic.Nuts)
            {
                MenschNut view = m.Nuts[n.List_Index];
                Assert.Equal(n.inBoard ? view.Myplayer.Nuts_Path[n.Myplayer.Nuts_Path.IndexOf(n.My_Cell)] : view.DefultCell, view.My_Cell);
            }
            Assert.Equal(m.logic.Winner_Chairnumber, m.logic.players[0].index);
            Assert.All(m.players[m.logic.Winner_Chairnumber].Nuts, n => Assert.True(n.Win));
            // The ranking names the winner first; its exit leaves the game for the main menu.
            Assert.Equal(m.players[m.logic.Winner_Chairnumber].MyPresent.user.Name, m.VictoryPanel.UserNames[0].text);
            GameStart.Tap(m.VictoryPanel.transform.Find("ExitButton").gameObject);
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
        }

        // The nuts of the seats as the server reports them (four a seat): at their start, but those named on the path
        // (nut -> path position) and those allowed to move.
        static List<MenschLogicNut_DataForSend> Nuts(int seats, Dictionary<int, int> onPath, params int[] canMove) => Enumerable.Range(0, 4 * seats).Select(k =>
            new MenschLogicNut_DataForSend { Nutindex = k % 4, Defult_Cell_Index = 10 * (k / 4) - 1, inBoard = onPath.ContainsKey(k), CanMove = canMove.Contains(k),
                My_Cell_Index = onPath.TryGetValue(k, out int at) ? (10 * (k / 4) + at) % 40 : 10 * (k / 4) - 1, My_Cell_PlayerList_Index = onPath.GetValueOrDefault(k, -1) }).ToList();

        [Fact]
        public void G12_mensch_online_the_servers_move_confirmations_move_the_nuts()
        {
            Boot(Serve());
            PlayToMainMenu();
            Room room = QuickMatch("Mensch");
            int seats = room.Presents.Count(p => p.IsReady == true), me = Chair(room), other = (me + 1) % seats;
            Assert.True(EngineHost.RunUntil(() => ClientSent(1740), Frames));
            MenschManager m = MenschManager.head;
            var none = new Dictionary<int, int>();
            ServerSends(1701, 1810, new MenschAction { RoomId = room.Id, Turn = me, Dice = 0, NutIndex = -1, Nuts_Data = Nuts(seats, none) }, Turn((byte)me));
            Assert.True(EngineHost.RunUntil(() => m.network.Turn == me && m.Dice.image.sprite == m.Dice.Sprites[0], Frames));
            Press(m.Dice);
            Assert.True(EngineHost.RunUntil(() => ClientSent(1702), Frames));
            ServerSends(1703, 1810, new MenschAction { RoomId = room.Id, Turn = me, Dice = 6, NutIndex = -1,
                Nuts_Data = Nuts(seats, none, Enumerable.Range(4 * me, 4).ToArray()) }, Turn((byte)me));
            Assert.True(EngineHost.RunUntil(() => m.Nuts[4 * me].CanMove && m.Dice.DiceEnded, Frames));
            Press(m.Nuts[4 * me]);
            Assert.True(EngineHost.RunUntil(() => ClientSent(1704), Frames));
            // The server confirms the player's nut entering the board, then the next seat's.
            ServerSends(1706, 1810, new MenschAction { RoomId = room.Id, Turn = other, Dice = 6, NutIndex = 4 * me,
                Nuts_Data = Nuts(seats, new Dictionary<int, int> { [4 * me] = 0 }) }, Turn((byte)other));
            Assert.True(EngineHost.RunUntil(() => m.Nuts[4 * me].My_Cell == m.players[me].Nuts_Path[0], Frames));
            ServerSends(1706, 1810, new MenschAction { RoomId = room.Id, Turn = other, Dice = 6, NutIndex = 4 * other,
                Nuts_Data = Nuts(seats, new Dictionary<int, int> { [4 * me] = 0, [4 * other] = 0 }) }, Turn((byte)other));
            Assert.True(EngineHost.RunUntil(() => m.Nuts[4 * other].My_Cell == m.players[other].Nuts_Path[0], Frames));
            Assert.Equal(m.players[me].Nuts_Path[0], m.Nuts[4 * me].My_Cell);
        }

        [Fact]
        public void G13_snakes_and_ladders_offline_against_two_bots_to_the_end()
        {
            Boot(Serve());
            PlayToMainMenu();
            OpenOffline("SnakesAndLadders", players: 3);
            EngineHost.FixedStep = 0.1f;
            SnakeAndLaddersManager m = null;
            Assert.True(EngineHost.RunUntil(() => (m = SnakeAndLaddersManager.Head) != null && m.game_panel.gameObject.activeSelf, Frames));
            Assert.Equal(3, m.server.players.Count);
            Assert.Equal(3, m.players.Count);
            // The player rolls whenever the dice is theirs; the bots roll for their seats.
            for (int step = 0; step < 30000 && !m.Victory_panel.gameObject.activeSelf; step++)
            {
                if (m.turn == 0 && !m.Dice.Blocker.activeSelf) Press(m.Dice);
                EngineHost.Step();
            }
            Assert.True(m.server.finishGame && m.Victory_panel.gameObject.activeSelf);
            // Every pawn stands where the rules put it, snakes and ladders taken; the winner on the last cell.
            Assert.True(EngineHost.RunUntil(() => !m.players.Any(p => p.go || p.Movelist.Count > 0), Frames));
            foreach (SnakeAndLaddersLogicPlayer p in m.server.players)
                Assert.Equal(p.Mycell?.index ?? 0, m.players[p.index].MyCell.Cellindex);
            Assert.Equal(99, m.server.players[0].Mycell.index);
        }

        [Fact]
        public void G13_snakes_and_ladders_online_another_players_pawn_moves_once_and_keeps_its_ladder()
        {
            Boot(Serve());
            PlayToMainMenu();
            Room room = QuickMatch("SnakesAndLadders");
            int seats = room.Presents.Count(p => p.IsReady == true), me = Chair(room), other = (me + 1) % seats;
            Assert.True(EngineHost.RunUntil(() => ClientSent(1540), Frames));
            SnakeAndLaddersManager m = SnakeAndLaddersManager.Head;
            ServerSends(1501, 1610, new SnakeAndLaddersAction { RoomId = room.Id, Turn = other }, Turn((byte)other));
            Assert.True(EngineHost.RunUntil(() => m.turn == other && m.Dice.Blocker.activeSelf, Frames));
            // The next seat rolls 4: from the start to cell 3, whose ladder leads to 13.
            var cells = Enumerable.Repeat(-1, seats).ToList();
            cells[other] = 13;
            ServerSends(1503, 1610, new SnakeAndLaddersAction { RoomId = room.Id, Turn = other, TargetCellsIndex = new List<int> { 4, 3 },
                Players_Cell_Index = cells }, Turn((byte)other));
            Assert.True(EngineHost.RunUntil(() => m.players[other].MyCell.Cellindex == 13 && !m.NutMoving && m.players[other].Movelist.Count == 0, Frames));
            EngineHost.RunUntil(() => false, 200);
            Assert.Equal(13, m.players[other].MyCell.Cellindex);
            Assert.Equal(m.cells[13].MyTrans.localPosition, m.players[other].trans.localPosition);
            // The ladder's foot no longer holds the pawn.
            Assert.DoesNotContain(m.players[other], m.cells[3].MyPlayers);
            Assert.Equal(0, m.players[me].MyCell.Cellindex);
        }

        [Fact]
        public void G13_snakes_and_ladders_online_as_a_viewer_sees_the_seated_players()
        {
            Boot(Serve());
            PlayToMainMenu();
            Room room = WatchRunning("SnakesAndLadders", 3);
            SnakeAndLaddersManager m = SnakeAndLaddersManager.Head;
            // The viewer owns no pawn: each pawn goes to the ready player of its chair, and the viewer never reports ready.
            Assert.True(m.IsViewer);
            Assert.Equal(room.Presents.Where(p => p.IsReady == true).OrderBy(p => p.ChairNumber).Select(p => p.UserId), m.players.Select(p => p.user.Id));
            Assert.DoesNotContain(m.players, p => p.IsOwner);
            EngineHost.RunUntil(() => false, 100);
            Assert.False(ClientSent(1540));
        }

        // Mafia's roles in the server's seat order (the player sits at chair 0).
        Mafia_Player.PlayerRole[] mafiaRoles;

        // The seats as the server reports them: the dead, then one seat's state changed.
        List<MafiaPlayerSnapshot> Seats(int[] dead, int seat = -1, Action<MafiaPlayerSnapshot> change = null) => Enumerable.Range(0, 10).Select(i =>
        {
            var s = new MafiaPlayerSnapshot { Index = (byte)i, Role = mafiaRoles[i], Team = new MafiaLogic(null, true).GetTeamForRole(mafiaRoles[i]),
                Health = dead.Contains(i) ? Mafia_Player.PlayerHealthState.Dead : Mafia_Player.PlayerHealthState.Alive, IsNightActActive = !dead.Contains(i) };
            if (i == seat) change(s);
            return s;
        }).ToList();

        // A Mafia match as the player starts it (the quick match), the server's roles dealt by seat and 2 s to look at
        // them; then the client reports ready.
        MafiaUIGameManager MafiaMatch(params Mafia_Player.PlayerRole[] roles)
        {
            Boot(Serve());
            PlayToMainMenu();
            QuickMatch("Mafia");
            Assert.True(EngineHost.RunUntil(() => ClientSent(4338), Frames));
            EngineHost.FixedStep = 0.1f;
            mafiaRoles = roles;
            MafiaServer(4339, new MafiaAction { playersRole = roles.Select(r => (byte)r).ToList(), playersTeam = Seats(new int[0]).Select(s => (byte)s.Team).ToList() }, 2000);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4340), Frames));
            Assert.Equal(roles[0], MafiaUIGameManager.head.ownerPlayer.roleData.role);
            return MafiaUIGameManager.head;
        }

        // The Mafia server's message to the player, in the room the quick match made, with the turn's length.
        void MafiaServer(int todo, MafiaAction action, int turnMs = 10000, params object[] more)
        {
            action.RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id;
            ServerSends(todo, 4410, new object[] { action, new TurnObject { StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = turnMs } }.Concat(more).ToArray());
        }

        int SentCount(int todo) => server.Received(SelvoroManager.Instance.userData.user.Id).Count(m => m.Contains("\"todo\":" + todo + ","));

        [Fact]
        public void G14_mafia_online_a_whole_game_from_the_quick_match_to_the_result()
        {
            // The player is the detective.
            MafiaUIGameManager m = MafiaMatch(Mafia_Player.PlayerRole.Detective, Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen,
                Mafia_Player.PlayerRole.Armored, Mafia_Player.PlayerRole.Sniper, Mafia_Player.PlayerRole.Reporter, Mafia_Player.PlayerRole.Doctor,
                Mafia_Player.PlayerRole.Mafia, Mafia_Player.PlayerRole.Negotiator, Mafia_Player.PlayerRole.Godfather);
            MafiaUIPlayerInputPanelManager input = m.panelMafiaUIPlayerInputPanelManager;
            Assert.Equal(10, SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Count);
            // The scene joined the room's voice (520) and connected with the grants the server gave.
            MediaStreamController voice = MediaStreamController.Resolve();
            Assert.True(EngineHost.RunUntil(() => ClientSent(520) && voice.CurrentState == MediaStreamController.VoiceState.Connected, Frames));
            var none = new int[0];
            Assert.Equal(9, m.network.MafiaGunman);

            // Day 2 (the introductions' day and night are left out): seat 2 speaks, the player is next. The player asks
            // for a challenge, the speaker accepts it; the ready-to-talk prompt comes and the player accepts to speak.
            MafiaServer(4301, new MafiaAction { Turn = 1, NextTurn = 0, DayCount = 1, GameState = 0,
                PlayersSnapshot = Seats(none, 1, s => { s.State = Mafia_Player.PlayerGameState.Speaking; s.IsCurrentTurn = true; }) }, 7000);
            Assert.True(EngineHost.RunUntil(() => m.network.Turn == 1 && input.ChallengeButton.gameObject.activeInHierarchy && input.ChallengeButton.interactable, Frames));
            GameStart.Tap(input.ChallengeButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4310), Frames));
            MafiaServer(4311, new MafiaAction { DayCount = 1, PlayersSnapshot = Seats(none, 0, s => s.IsRequestForChallenge = true) });
            Assert.True(EngineHost.RunUntil(() => m.ownerPlayer.IsRequestForChallenge && m.ownerPlayer.Other_challengeRequest.activeSelf, Frames));
            MafiaServer(4309, new MafiaAction { Turn = 1, DayCount = 1, PlayersSnapshot = Seats(none, 0, s => { s.IsRequestForChallenge = true; s.IsChallengeAccepted = true; }) });
            Assert.True(EngineHost.RunUntil(() => input.Image_ChallengeState.gameObject.activeSelf && input.Text_ChallengeState.text == "قبول شد", Frames));
            MafiaUIReadyToTalkPanel ready = m.panelTargetResult.readyToTalkPanel;
            Assert.True(EngineHost.RunUntil(() => ready.Panel.activeInHierarchy, Frames));
            GameStart.Tap(ready.Panel.transform.Find("AcceptButton").gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4304), Frames));

            // The player's turn: the microphone is open; the player mutes it (the server echoes it), then ends the turn.
            MafiaServer(4301, new MafiaAction { Turn = 0, NextTurn = 2, DayCount = 1, GameState = 0,
                PlayersSnapshot = Seats(none, 0, s => { s.State = Mafia_Player.PlayerGameState.Speaking; s.IsCurrentTurn = true; }) });
            Assert.True(EngineHost.RunUntil(() => !voice.IsUserLocallyMuted && input.Panel_YourTurnOptions.activeSelf, Frames));
            GameStart.Tap(input.Panel_YourTurnOptions_DayTalkingMode.transform.Find("MicrophoneButton").gameObject);
            Assert.True(EngineHost.RunUntil(() => SentCount(4304) == 2, Frames));
            MafiaServer(4305, new MafiaAction { DayCount = 1, PlayersSnapshot = Seats(none, 0, s => { s.State = Mafia_Player.PlayerGameState.Mute; s.IsCurrentTurn = true; }) });
            Assert.True(EngineHost.RunUntil(() => voice.IsUserLocallyMuted && !m.ownerPlayer.IsMicrophoneActive, Frames));
            GameStart.Tap(input.Panel_YourTurnOptions_DayTalkingMode.transform.Find("SkipButton").gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4302), Frames));

            // The vote: seat 10 is on the vote and the player votes; the server counts it.
            MafiaServer(4315, new MafiaAction { Turn = 9, DayCount = 1, GameState = 1, PlayersSnapshot = Seats(none, 9, s => s.State = Mafia_Player.PlayerGameState.GettingVote) });
            Assert.True(EngineHost.RunUntil(() => m.gameState == MafiaLogic.GameState.Vote && input.Panel_OthersTurnOptions_VoteMode.activeInHierarchy, Frames));
            GameStart.Tap(input.Panel_OthersTurnOptions_VoteMode.transform.Find("VoteButton").gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4316), Frames));
            var voted = Seats(none, 9, s => { s.State = Mafia_Player.PlayerGameState.GettingVote; s.VoteCount = 6; });
            voted[0].IsPlayerVoted = true;
            MafiaServer(4317, new MafiaAction { DayCount = 1, PlayersSnapshot = voted });
            Assert.True(EngineHost.RunUntil(() => m.ownerPlayer.IsVoted && m.players[9].VoteCounterText.text == "6", Frames));

            // Seat 10 defends itself, the final vote takes it, and it says its last words.
            MafiaServer(4319, new MafiaAction { Turn = 9, DayCount = 1, GameState = 2, PlayersSnapshot = Seats(none, 9, s => { s.State = Mafia_Player.PlayerGameState.Accused; s.IsPlayerAccused = true; }) });
            Assert.True(EngineHost.RunUntil(() => m.gameState == MafiaLogic.GameState.Vindication && m.players[9].ProfileIconPanel.activeSelf, Frames));
            MafiaServer(4315, new MafiaAction { Turn = 9, DayCount = 1, GameState = 3, PlayersSnapshot = Seats(none, 9, s => { s.State = Mafia_Player.PlayerGameState.GettingVote; s.IsPlayerAccused = true; }) });
            Assert.True(EngineHost.RunUntil(() => m.gameState == MafiaLogic.GameState.FinalVote && input.Panel_OthersTurnOptions_VoteMode.activeInHierarchy, Frames));
            GameStart.Tap(input.Panel_OthersTurnOptions_VoteMode.transform.Find("VoteButton").gameObject);
            Assert.True(EngineHost.RunUntil(() => SentCount(4316) == 2, Frames));
            MafiaServer(4321, new MafiaAction { Turn = 9, DayCount = 1, GameState = 4, PlayersSnapshot = Seats(none, 9, s => { s.State = Mafia_Player.PlayerGameState.Speaking; s.IsPlayerAccused = true; }) });
            Assert.True(EngineHost.RunUntil(() => m.gameState == MafiaLogic.GameState.Execution && input.Panel_NoneAction_Parent.activeSelf, Frames));

            // The night: seat 10 is out, the gun passes to the mafia (seat 8). The player, the detective, asks about
            // seat 8 and the server answers: mafia. The mafia's shot is not the detective's to see.
            var executed = new[] { 9 };
            MafiaServer(4323, new MafiaAction { DayCount = 1, GameState = 5, GunmanMafia = 7, PlayersSnapshot = Seats(executed, 9, s => s.State = Mafia_Player.PlayerGameState.Killed) });
            Assert.True(EngineHost.RunUntil(() => m.nightPanel.activeSelf && input.Panel_Night.gameObject.activeSelf, Frames));
            Assert.Equal(Mafia_Player.PlayerHealthState.Dead, m.players[9].state);
            MafiaUIGetPlayerEffect seat8 = m.players[7].mafiaUIGetPlayerEffect;
            GameStart.Tap(seat8.gameObject);
            Assert.Equal(MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithDone, seat8.Mode);
            var done = seat8.transform.Find("Done").GetComponent<UnityEngine.UI.Button>();
            Assert.True(done.gameObject.activeSelf);
            GameStart.Tap(done.gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4324), Frames));
            MafiaServer(4325, new MafiaAction { DayCount = 1, ActResult = new NightActionResult { Effect = NightEffect.Investigated, ActorRole = Mafia_Player.PlayerRole.Detective,
                actorIndex = 0, IsActDone = true, ActResult = true, TargetsIndex = new List<byte> { 7 } } });
            var report = m.panelTargetResult.transform.Find("popularBoard/bodyText").GetComponent<RTLTMPro.RTLTextMeshPro>();
            Assert.True(EngineHost.RunUntil(() => report.text == "شخص مورد نظر از اعضای مافیا است", Frames));
            MafiaServer(4325, new MafiaAction { DayCount = 1, ActResult = new NightActionResult { Effect = NightEffect.Killed, ActorRole = Mafia_Player.PlayerRole.Mafia,
                actorIndex = 7, IsActDone = true, ActResult = true, MafiaNightAct = MafiaLogic.MafiaNightAct.Shoot, TargetsIndex = new List<byte> { 4 } } });
            MafiaServer(4325, new MafiaAction { DayCount = 1, ActResult = new NightActionResult { Effect = NightEffect.Healed, ActorRole = Mafia_Player.PlayerRole.Doctor,
                actorIndex = 6, IsActDone = true, ActResult = true, TargetsIndex = new List<byte> { 6 } } });
            EngineHost.RunUntil(() => false, 30);
            Assert.Equal(MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect, m.players[4].mafiaUIGetPlayerEffect.Mode);
            Assert.Equal(MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect, m.players[6].mafiaUIGetPlayerEffect.Mode);

            // The morning of the inquiry's day: the report names the night's dead (seat 5, shot; the doctor saved only
            // himself), then the town votes to hear how many of each side are out: the player votes, the server counts
            // the votes and answers.
            var shot = new[] { 4, 9 };
            MafiaServer(4333, new MafiaAction { DayCount = 2, GameState = 6, showInquiryAccess = true, DeadPlayersAtNight = new List<byte> { 4 }, PlayersSnapshot = Seats(shot) }, 8000);
            Assert.True(EngineHost.RunUntil(() => report.text.Contains("بازیکن5کشته شد"), Frames));
            Assert.True(EngineHost.RunUntil(() => m.players[4].state == Mafia_Player.PlayerHealthState.Dead && !m.nightPanel.activeSelf, Frames));
            Assert.Equal(8, m.players.Count(p => p.state == Mafia_Player.PlayerHealthState.Alive));
            Transform results = m.panelTargetResult.transform;
            Assert.True(EngineHost.RunUntil(() => results.Find("inquiryGetVoteBoard").gameObject.activeSelf && input.Panel_OthersTurnOptions_VoteMode.activeInHierarchy, Frames));
            // The inquiry's board shows no night report: the report's text is the popular board's, hidden with it.
            Assert.False(report.gameObject.activeInHierarchy);
            GameStart.Tap(input.Panel_OthersTurnOptions_VoteMode.transform.Find("VoteButton").gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4334), Frames));
            MafiaServer(4335, new MafiaAction { DayCount = 2, GameState = 6, PlayersSnapshot = Seats(shot), inquiryResult = new MafiaInquiryResult { VottersCount = 6 } });
            Assert.True(EngineHost.RunUntil(() => results.Find("inquiryGetVoteBoard/inquiryVotersCount").GetComponent<RTLTMPro.RTLTextMeshPro>().text == "X6", Frames));
            MafiaServer(4337, new MafiaAction { DayCount = 2, GameState = 6, PlayersSnapshot = Seats(shot),
                inquiryResult = new MafiaInquiryResult { IsCurrect = true, VottersCount = 6, MafiaDeadsCount = 1, CitizenDeadsCount = 1 } });
            Assert.True(EngineHost.RunUntil(() => results.Find("inquiryResultBoard").gameObject.activeSelf, Frames));
            Assert.Equal("1", results.Find("inquiryResultBoard/mafiaDeadCountText").GetComponent<RTLTMPro.RTLTextMeshPro>().text);

            // The end (the rest of the day's vote and the next night are left out): the town has taken the last of the
            // mafia and wins; the boards show every seat.
            var over = new[] { 4, 7, 8, 9 };
            MafiaServer(4329, new MafiaAction { DayCount = 3, FinishGame = 0, PlayersSnapshot = Seats(over) }, 10000,
                new List<GameResult> { new GameResult { RoomId = SelvoroManager.Instance.gamesManager.ActiveRoom.Id, UserId = SelvoroManager.Instance.userData.user.Id, GameState = GameResult.State.Win } });
            Assert.True(EngineHost.RunUntil(() => m.panelVictory.gameObject.activeSelf, Frames));
            Assert.Equal(MafiaLogic.GameState.FinishGame, m.gameState);
            Assert.Equal(3, m.panelVictory.mafiaBoard.childCount);
            Assert.Equal(7, m.panelVictory.citizenBoard.childCount);
            // The result's exit leaves the room (the server's answer takes the game away) for the main menu, where the result popup
            // takes the player's result.
            GameStart.Tap(m.panelVictory.exitButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Mafia").IsValid()
                && UiManager.Instance.Panels.First(p => p.typePanel == PanelType.PanelMainMenu20).gameObject.activeInHierarchy, Frames));
            Assert.True(EngineHost.RunUntil(() => Logged("GameReward:Start"), Frames));
        }

        [Fact]
        public void G14_mafia_online_the_mafia_team_sees_its_shot_and_not_the_towns_acts()
        {
            // The player is a plain mafia; the godfather (seat 10) holds the gun.
            MafiaUIGameManager m = MafiaMatch(Mafia_Player.PlayerRole.Mafia, Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen,
                Mafia_Player.PlayerRole.Armored, Mafia_Player.PlayerRole.Sniper, Mafia_Player.PlayerRole.Reporter, Mafia_Player.PlayerRole.Detective,
                Mafia_Player.PlayerRole.Doctor, Mafia_Player.PlayerRole.Negotiator, Mafia_Player.PlayerRole.Godfather);
            Assert.Equal(9, m.network.MafiaGunman);
            // The night after the godfather's execution: the gun passes to the player, and the team's seats show their roles.
            MafiaServer(4323, new MafiaAction { DayCount = 1, GameState = 5, GunmanMafia = 0, PlayersSnapshot = Seats(new[] { 9 }, 9, s => s.State = Mafia_Player.PlayerGameState.Killed) });
            var report = m.panelTargetResult.transform.Find("popularBoard/bodyText").GetComponent<RTLTMPro.RTLTextMeshPro>();
            Assert.True(EngineHost.RunUntil(() => m.nightPanel.activeSelf && m.network.MafiaGunman == 0, Frames));
            Assert.Equal("اکنون تنفگ به دست بازیکن 1 داده شد!", report.text);
            Assert.True(m.players[8].RoleBoard.gameObject.activeSelf);
            Assert.Equal("Negotiator", m.players[8].RoleText.text);
            // The player shoots seat 5 (a mafia's shot is sent at once); the server's result marks its target for the team
            // and takes the negotiator's act for the night. The doctor's heal on the same seat is not the team's to see.
            MafiaUIGetPlayerEffect seat5 = m.players[4].mafiaUIGetPlayerEffect;
            GameStart.Tap(seat5.gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4324), Frames));
            MafiaServer(4325, new MafiaAction { DayCount = 1, ActResult = new NightActionResult { Effect = NightEffect.Killed, ActorRole = Mafia_Player.PlayerRole.Mafia,
                actorIndex = 0, IsActDone = true, ActResult = true, MafiaNightAct = MafiaLogic.MafiaNightAct.Shoot, TargetsIndex = new List<byte> { 4 } } });
            var cancel = seat5.transform.Find("Cancel").GetComponent<UnityEngine.UI.Button>();
            Assert.True(EngineHost.RunUntil(() => seat5.Mode == MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel && cancel.gameObject.activeSelf, Frames));
            Assert.False(m.players[8].CanActAtNight);
            MafiaServer(4325, new MafiaAction { DayCount = 1, ActResult = new NightActionResult { Effect = NightEffect.Healed, ActorRole = Mafia_Player.PlayerRole.Doctor,
                actorIndex = 7, IsActDone = true, ActResult = true, TargetsIndex = new List<byte> { 4 } } });
            EngineHost.RunUntil(() => false, 30);
            Assert.True(seat5.IsSelected && cancel.gameObject.activeSelf);
            // The player takes the shot back; the server's answer clears the mark.
            GameStart.Tap(cancel.gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4326), Frames));
            MafiaServer(4327, new MafiaAction { DayCount = 1, ActResult = new NightActionResult { Effect = NightEffect.Killed, ActorRole = Mafia_Player.PlayerRole.Mafia,
                actorIndex = 0, IsActDone = true } });
            Assert.True(EngineHost.RunUntil(() => seat5.Mode == MafiaUIGetPlayerEffect.GetPlayerEffectModes.ReadyForSelect && !seat5.IsSelected, Frames));
        }

        [Fact]
        public void G14_mafia_online_the_mafias_shot_is_marked_in_a_game_dealt_without_a_negotiator()
        {
            MafiaUIGameManager m = MafiaMatch(Mafia_Player.PlayerRole.Mafia, Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen,
                Mafia_Player.PlayerRole.Armored, Mafia_Player.PlayerRole.Sniper, Mafia_Player.PlayerRole.Reporter, Mafia_Player.PlayerRole.Detective,
                Mafia_Player.PlayerRole.Doctor, Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Godfather);
            MafiaServer(4323, new MafiaAction { DayCount = 1, GameState = 5, GunmanMafia = 0, PlayersSnapshot = Seats(new[] { 9 }, 9, s => s.State = Mafia_Player.PlayerGameState.Killed) });
            Assert.True(EngineHost.RunUntil(() => m.nightPanel.activeSelf && m.network.MafiaGunman == 0, Frames));
            MafiaUIGetPlayerEffect seat5 = m.players[4].mafiaUIGetPlayerEffect;
            GameStart.Tap(seat5.gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(4324), Frames));
            MafiaServer(4325, new MafiaAction { DayCount = 1, ActResult = new NightActionResult { Effect = NightEffect.Killed, ActorRole = Mafia_Player.PlayerRole.Mafia,
                actorIndex = 0, IsActDone = true, ActResult = true, MafiaNightAct = MafiaLogic.MafiaNightAct.Shoot, TargetsIndex = new List<byte> { 4 } } });
            Assert.True(EngineHost.RunUntil(() => seat5.Mode == MafiaUIGetPlayerEffect.GetPlayerEffectModes.SelectedWithCancel, Frames));
        }

        [Fact]
        public void G14_mafia_rules_on_the_device_answer_the_clients_posts()
        {
            Boot(Serve());
            PlayToMainMenu();
            // A scene that holds the rules on the device: MafiaServerManager, wired to the scene's client as it loads.
            var rules = new GameObject("MafiaServerManager").AddComponent<MafiaServerManager>();
            void Wire(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) => typeof(MafiaServerManager)
                .GetField("Client", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(rules, MafiaUIGameManager.head.network);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += Wire;
            try { QuickMatch("Mafia"); Assert.True(EngineHost.RunUntil(() => MafiaUIGameManager.head != null, Frames)); }
            finally { UnityEngine.SceneManagement.SceneManager.sceneLoaded -= Wire; }
            MafiaUIGameManager m = MafiaUIGameManager.head;
            // The roles come from the device's rules (seat order), the reveal ends, and the first day starts.
            Assert.True(EngineHost.RunUntil(() => m.ownerPlayer.roleData != null, Frames));
            Assert.Equal(Mafia_Player.PlayerRole.Citizen, m.ownerPlayer.roleData.role);
            Assert.Equal(MafiaLogic.GameTeams.Bad, m.players[9].roleData.team);
            Assert.True(EngineHost.RunUntil(() => m.network.snapshots.Count == 10 && m.gameState == MafiaLogic.GameState.DayTalking, Frames));
            Assert.False(ClientSent(4338));
            Assert.False(ClientSent(4340));
        }
    }
}