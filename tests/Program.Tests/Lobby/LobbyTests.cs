using System;
using System.Linq;
using System.Text.Json.Nodes;
using Program.Tests.Start;
using ProgramStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Lobby
{
    // N2-N6: the game grid, quick match, rooms and the room lobby, from the start against the server's stand-in.
    public sealed class LobbyTests : StartSession
    {
        static MainMenuGameIconButton Tile(string name) => Object.FindObjectsByType<MainMenuGameIconButton>(FindObjectsSortMode.None)
            .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.name == name);

        // The game's scene is loaded and its root objects made (a scene of an earlier test stays listed by name).
        static bool GameSceneLoaded() => SceneManager.GetSceneByName("Backgammon").IsValid() && UnityEngine.Object.FindFirstObjectByType<backgamon_manager>();

        static T Panel<T>() where T : PanelBase => UiManager.Instance.Panels.OfType<T>().First();

        [Fact]
        public void N2_the_grid_shows_online_and_offline_only_games_and_their_info_cards()
        {
            Serve();
            // Dooz is offered offline only: its online entry leaves the catalog.
            JsonArray games = server.State.Catalog["game"]["Games"].AsArray();
            games.Remove(games.First(g => (string)g["Name"] == "Dooz" && (int)g["GameMode"] == 32));
            // Mensch is coming soon; the server has no art for it, and its tile still shows it closed to play.
            foreach (var g in games.Where(g => (string)g["Name"] == "Mensch")) g["State"] = (int)GameState.Soon;
            Boot(server);
            PlayToMainMenu();
            Assert.True(EngineHost.RunUntil(() => Tile("Dooz") && Tile("Backgammon"), Frames));
            Assert.True(EngineHost.RunUntil(() => Tile("Mensch") && !Tile("Mensch").button.interactable, Frames));
            var info = Panel<PanelGameInfo>();
            foreach (var (name, online) in new[] { ("Dooz", false), ("Backgammon", true) })
            {
                Tile(name).button.onClick.Invoke();
                Assert.True(EngineHost.RunUntil(() => Logged("GameInfo:" + name + ":Start"), Frames), name);
                Assert.True(info.gameObject.activeSelf && info.offlineButton.gameObject.activeSelf);
                Assert.Equal(online, info.onlineButton.gameObject.activeSelf);
                info.closeButton.onClick.Invoke();
                EngineHost.RunUntil(() => false, 30);
            }
        }
    
        [Fact]
        public void N3_quick_match_waits_in_the_lobby_fills_with_bots_and_loads_the_game_scene()
        {
            Boot(Serve());
            PlayToMainMenu();
            PanelGameInfo info = OpenGameCard("Backgammon");
            Panel<PanelQuickMatch>().WaitTimeToFillFullBot = 1f;
            Assert.True(EngineHost.RunUntil(() => NetworkConnectionCheck.Instance.IsOnline, Frames));
            info.onlineButton.onClick.Invoke();
            Assert.True(Shows(PanelType.PanelQuickMatch130));
            // The game's scene loads and the social UI is hidden over it.
            Assert.True(EngineHost.RunUntil(() => GameSceneLoaded() && !UiManager.Instance.gameObject.activeSelf, Frames));
            GamesManager games = SelvoroManager.Instance.gamesManager;
            Assert.Equal(2, games.ActiveRoom.Presents.Count);
            Assert.Same(games.ActiveRoom, games.ActiveGame.room);
        }
    
        static PanelBase Panel(PanelType type) => UiManager.Instance.Panels.First(p => p.typePanel == type);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void N4_creates_an_online_room_or_starts_an_offline_match_against_bots(bool online)
        {
            Boot(Serve());
            PlayToMainMenu();
            var config = (RoomConfigPanel)Panel(PanelType.PanelRoomConfig102);
            int me = SelvoroManager.Instance.userData.user.Id;
            if (online)
            {
                GameStart.Tap(OpenRooms("Backgammon").creteRoomButton.gameObject);
                // The config shows the items the game's room takes, each with its dropdown (the time in seconds); an item hidden
                // hides its dropdown.
                Assert.Equal(new[] { "30" }, config.timeItemDropdown.options.Select(o => o.text));
                Assert.True(config.timeItemDropdown.gameObject.activeInHierarchy);
                Assert.False(config.maxPlayerNumberItemDropdown.gameObject.activeInHierarchy);
            }
            else
            {
                SelvoroManager.Instance.BotList = null;
                GameStart.Tap(OpenGameCard("Backgammon").offlineButton.gameObject);
            }
            Assert.True(config.gameObject.activeSelf);
            EngineHost.Step();
            GameStart.Tap(config.confirmButton.gameObject);
            if (online)
            {
                // The server made the room with the player in it, and the room list sent the player into its lobby.
                Assert.True(EngineHost.RunUntil(() => Panel(PanelType.PanelPresentRoom103).gameObject.activeSelf, Frames));
                lock (server.State.Gate) Assert.Contains(server.State.Rooms.Values, r => r.GameId == 7 && r.OwnerId == me && r.Members.Contains(me));
                return;
            }
            // Offline the player and a bot of the server's list (read again, without blocking the loop) sit ready.
            Assert.True(EngineHost.RunUntil(() => GameSceneLoaded(), Frames));
            // The camera goes into the game's scene once it has loaded.
            Assert.True(EngineHost.RunUntil(() => SelvoroManager.Instance.SceneManage.mainCam.gameObject.scene == SceneManager.GetSceneByName("Backgammon"), 10));
            Room room = SelvoroManager.Instance.gamesManager.ActiveRoom;
            Assert.Equal(8, room.GameId);
            Assert.Equal(new[] { me, 901 }, room.Presents.Select(p => p.UserId));
            Assert.All(room.Presents, p => Assert.True(p.IsSeat == true && p.IsReady == true));
        }
    
        // A room another player opened on the server (started: a running game with a bot), as the stand-in keeps it.
        GameServer.Room OthersRoom(bool started)
        {
            int other = (int)server.State.NewUser("device-" + started)["Id"];
            var room = new GameServer.Room { Id = (int)server.State.NextId(), GameId = 7, OwnerId = other, Started = started,
                Info = new JsonObject { ["MaxPlayerNumber"] = 4, ["IsPrivate"] = false, ["IsQuickMatch"] = false, ["RoomLevel"] = 1 } };
            foreach (int m in started ? new[] { other, 901 } : new[] { other })
            {
                room.Members.Add(m); room.Chairs[m] = room.Members.Count - 1; room.Seated.Add(m); room.Ready.Add(m); room.Entered[m] = DateTime.UtcNow;
            }
            if (started) room.StartedAt = DateTime.UtcNow;
            lock (server.State.Gate) server.State.Rooms[room.Id] = room;
            return room;
        }

        static RoomItem Item(long roomId) => UnityEngine.Object.FindObjectsByType<RoomItem>(FindObjectsSortMode.None).FirstOrDefault(i => i.gameObject.activeInHierarchy && i.name == "Room: " + roomId);

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void N5_joins_an_open_room_from_the_list_or_watches_a_running_game(bool watch)
        {
            Boot(Serve());
            GameServer.Room room = OthersRoom(watch);
            PlayToMainMenu();
            int me = SelvoroManager.Instance.userData.user.Id;
            OpenRooms("Backgammon");
            if (watch) ((RoomPanel)Panel(PanelType.PanelRoom100)).runningGameButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Item(room.Id), Frames));
            EngineHost.Step();
            Item(room.Id).roomItemButton.onClick.Invoke();
            if (!watch)
            {
                Assert.True(EngineHost.RunUntil(() => Panel(PanelType.PanelPresentRoom103).gameObject.activeSelf, Frames));
                lock (server.State.Gate) Assert.Contains(me, room.Members);
                Assert.Equal(room.Id, SelvoroManager.Instance.gamesManager.ActiveRoom.Id);
                // The lists' rows finish loading their creators' avatars before the scene goes.
                EngineHost.RunUntil(() => false, 60);
                return;
            }
            var enter = (PanelEnterRunningGame)Panel(PanelType.PanelEnterRunningGame111);
            Assert.True(enter.gameObject.activeSelf);
            EngineHost.Step();
            enter.runningGameEnterConfirmButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => GameSceneLoaded(), Frames));
            lock (server.State.Gate) Assert.Contains(me, room.Viewers);
            Assert.Equal(room.Id, SelvoroManager.Instance.gamesManager.ActiveRoom.Id);
            EngineHost.RunUntil(() => false, 60);
        }
    
        // The player's own room: the games tab's tile, the room list's create button, the room config's confirm.
        static void CreateRoom()
        {
            OpenRooms("Backgammon").creteRoomButton.onClick.Invoke();
            EngineHost.Step();
            ((RoomConfigPanel)Panel(PanelType.PanelRoomConfig102)).confirmButton.onClick.Invoke();
        }

        static PresentItem Seat(int chair) => UnityEngine.Object.FindObjectsByType<PresentItem>(FindObjectsSortMode.None)
            .FirstOrDefault(i => i.gameObject.activeInHierarchy && i.room != null && i.ChairNumber == chair);

        static bool[] Shown(params Button[] buttons) => buttons.Select(b => b.gameObject.activeInHierarchy).ToArray();

        [Fact]
        public void N6_the_room_lobby_seats_the_player_and_a_bot_and_starts_when_all_are_ready()
        {
            Boot(Serve());
            PlayToMainMenu();
            CreateRoom();
            // The chairs take their faces when the server's room update comes in: an empty chair hides its seated face.
            Assert.True(EngineHost.RunUntil(() => Seat(0) && Seat(1) && !Seat(0).seatBackImage.activeSelf && !Seat(1).seatBackImage.activeSelf, Frames));
            // An empty chair's face: take seat and, for the room's admin, add bot; no leave seat or remove bot.
            Assert.All(new[] { Seat(0), Seat(1) }, s => Assert.Equal(new[] { true, true, false, false }, Shown(s.isSeatPresentButton, s.addBotButton, s.isSeatPresentFalseButton, s.removeBotButton)));
            int me = SelvoroManager.Instance.userData.user.Id;
            Seat(0).isSeatPresentButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Seat(0).present?.UserId == me && Seat(0).present.IsSeat == true, Frames));
            Seat(1).addBotButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Seat(1).present?.UserId == 901, Frames));
            // The player's own chair: leave seat and ready, no take seat or add bot; the bot's chair: remove bot.
            Assert.Equal(new[] { true, true, false, false, true }, Shown(Seat(0).isSeatPresentFalseButton, Seat(0).isReadyButton, Seat(0).isSeatPresentButton, Seat(0).addBotButton, Seat(1).removeBotButton));
            Seat(0).isReadyButton.onClick.Invoke();
            // Every chair is taken by a ready player: the server starts the room and the lobby loads the game's scene.
            Assert.True(EngineHost.RunUntil(GameSceneLoaded, Frames));
            Room room = SelvoroManager.Instance.gamesManager.ActiveRoom;
            Assert.Same(room, SelvoroManager.Instance.gamesManager.ActiveGame.room);
            Assert.Equal(new[] { me, 901 }, room.Presents.OrderBy(p => p.ChairNumber).Select(p => p.UserId));
            // Once the game's screen is up, leaving it by its menu's exit comes back to the main menu, the lobby waking and
            // closing on the way: the voice the seat joined is left (522), and the lobby's waking throws nothing.
            MediaStreamController voice = MediaStreamController.Resolve();
            Assert.True(EngineHost.RunUntil(() => voice.CurrentState == MediaStreamController.VoiceState.Connected && !UiManager.Instance.gameObject.activeSelf, Frames));
            LeaveByMenuExit();
            Assert.True(EngineHost.RunUntil(() => voice.CurrentState == MediaStreamController.VoiceState.Disconnected && server.Received(me).Any(m => m.Contains("\"todo\":522")), Frames));
            EngineHost.RunUntil(() => false, 60);
            Assert.False(Logged("NullReferenceException"));
        }
    
        [Fact]
        public void N9_voice_joins_when_seated_mutes_shows_its_status_and_leaves_when_standing()
        {
            Boot(Serve());
            PlayToMainMenu();
            CreateRoom();
            Assert.True(EngineHost.RunUntil(() => Seat(0), Frames));
            EngineHost.Step();
            // The lobby's voice widgets: the status dot and the bridge's mute button.
            Transform lobby = Panel(PanelType.PanelPresentRoom103).transform;
            // Another player sits in chair 1 of the player's room; the room's update on the player's seat brings it to the lobby.
            int me = SelvoroManager.Instance.userData.user.Id, other;
            GameServer.Room room;
            lock (server.State.Gate) { other = (int)server.State.NewUser("device-other")["Id"]; room = server.State.Rooms.Values.First(r => r.OwnerId == me); room.Members.Add(other); room.Chairs[other] = 1; room.Seated.Add(other); room.Entered[other] = DateTime.UtcNow; }
            Seat(0).isSeatPresentButton.onClick.Invoke();
            MediaStreamController voice = MediaStreamController.Resolve();
            // Seated, the lobby asks for the voice room (520); the server's reply (521) connects the voice client.
            Assert.True(EngineHost.RunUntil(() => voice.CurrentState == MediaStreamController.VoiceState.Connected, Frames));
            Assert.True(voice.CanPublish);
            Image statusDot = lobby.GetComponentInChildren<VoiceStatusIndicator>().GetComponentsInChildren<Image>(true).First(i => i.name == "statusDot");
            Assert.True(EngineHost.RunUntil(() => statusDot.color == Color.green, Frames));
            Button mute = lobby.GetComponentInChildren<MyVoiceBridge>().GetComponentsInChildren<Button>(true).First(b => b.name == "muteButton");
            Assert.True(mute.interactable);
            mute.onClick.Invoke();
            Assert.True(voice.IsUserLocallyMuted);
            // The room's admin stands the other player up by the leave-seat button of that player's chair.
            Assert.True(EngineHost.RunUntil(() => Seat(1).present?.UserId == other && Seat(1).isSeatPresentFalseButton.gameObject.activeInHierarchy, Frames));
            Seat(1).isSeatPresentFalseButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Seat(1).present == null, Frames));
            lock (server.State.Gate) Assert.Equal(new[] { me }, room.Seated);
            // Standing up by the leave-seat button leaves the voice room (522).
            Seat(0).isSeatPresentFalseButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => voice.CurrentState == MediaStreamController.VoiceState.Disconnected, Frames));
            Assert.Contains(server.Received(SelvoroManager.Instance.userData.user.Id), m => m.Contains("\"todo\":522"));
            Assert.Equal(Color.gray, statusDot.color);
        }
    }
}
