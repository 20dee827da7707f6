using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameServer;
using ProgramStart;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Start
{
    // The start's own scene on the engine's frame loop, against the game server's stand-in on free loopback ports
    // (the Local environment is pointed at them): what every job test begins with, and the player's way to the menu.
    [Collection("Engine")]
    public abstract class StartSession : IDisposable
    {
        protected readonly string data = Directory.CreateTempSubdirectory("start-").FullName;
        readonly List<string> log = new List<string>();
        protected StandInServer server;

        protected StartSession() => Application.logMessageReceived += OnLog;

        void OnLog(string message, string stack, LogType type) { lock (log) log.Add(message); }

        public virtual void Dispose()
        {
            GameStart.Unload();
            Application.logMessageReceived -= OnLog;
            Stop();
            // A file the last start still writes (a log line, a cached download) may land while the folder goes: leave it then.
            try { Directory.Delete(data, true); } catch (IOException) { }
        }

        // The server starts and stops off the loop's thread, so that none of its awaits waits for the loop.
        protected StandInServer Serve() => server = Task.Run(() => StandInServer.StartAsync(0, 0, 0)).Result;
        protected void Stop() { if (server != null) Task.Run(() => server.DisposeAsync().AsTask()).Wait(); server = null; }

        protected void Boot(StandInServer s)
        {
            GameStart.Configure(data);
            GameStart.BuildFirstScene(network =>
            {
                ServerEnvironmentConfig local = network.ActiveEnvironment;
                local.WebApi.Port = s.WebApiPort.ToString();
                local.Socket.Port = s.SocketPort.ToString();
                local.Asset.Port = s.AssetPort.ToString();
                local.Analytics.Port = s.WebApiPort.ToString();
            });
        }

        protected static bool Shows(PanelType panel) => UiManager.Instance && UiManager.Instance.ActivePanel?.typePanel == panel;

        // The main menu is the panel on screen (ShowPanel hid the others). Its OnEnable opens the rate-us panel over
        // it at once (MainMenuPanel.cs:319), which asks nothing before games are played, so that one is the active panel.
        protected static bool AtMainMenu() => UiManager.Instance && UiManager.Instance.Panels.All(p => p.gameObject.activeSelf
            == (p.typePanel == PanelType.PanelMainMenu20 || p.typePanel == PanelType.PopupRateUs23 && Shows(PanelType.PopupRateUs23)));

        // The visible dialog's button on screen labelled so (the label is the text inside the button).
        protected static Button DialogButton(string label)
        {
            DialogPopup dialog = UnityEngine.Object.FindObjectsByType<DialogPopup>(FindObjectsSortMode.None).FirstOrDefault(d => d.IsVisible);
            return dialog?.GetComponentsInChildren<Button>().FirstOrDefault(b => b.GetComponentInChildren<RTLTextMeshPro>()?.text == label);
        }

        // The in-game menu's button, its exit, then its dialog's exit: the taps that leave a game for the main menu.
        protected static void LeaveByMenuExit()
        {
            var menu = UnityEngine.Object.FindFirstObjectByType<MenuInGamePanel>();
            GameStart.Tap(menu.openMenuPanelButton.gameObject);
            GameStart.Tap(menu.exitButton.gameObject);
            Button leave = null;
            Assert.True(EngineHost.RunUntil(() => leave = DialogButton("خروج"), Frames));
            GameStart.Tap(leave.gameObject);
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
        }

        // The bottom bar's chat button (the player's way to the conversation list), then the conversation's row once shown.
        protected static ConversationUIItem OpenChats(long conversation)
        {
            GameObject.Find("Canvas/BottomPanel/BtnChat").GetComponent<Button>().onClick.Invoke();
            ConversationUIItem row = null;
            Assert.True(EngineHost.RunUntil(() => (row = UnityEngine.Object.FindObjectsByType<ConversationUIItem>(FindObjectsSortMode.None)
                .FirstOrDefault(r => r.gameObject.activeInHierarchy && r._currentData?.Id == conversation)) != null, Frames));
            return row;
        }

        protected bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

        // The player's way to the main menu: a new account names itself (207) and skips the referral code (208).
        protected static void PlayToMainMenu()
        {
            PanelBase shown = null;
            while (EngineHost.RunUntil(() => AtMainMenu() || UiManager.Instance.ActivePanel != shown
                       && (Shows(PanelType.PanelProfileFirstUpdate207) || Shows(PanelType.PanelProfileReferralCode208)), Frames)
                   && !AtMainMenu())
            {
                shown = UiManager.Instance.ActivePanel;
                // A player presses a button once the panel is on screen: one frame later, after its Start.
                EngineHost.Step();
                if (shown is UserProfileFirstUpdatePanel first) { first.nameInputField.text = "Player"; first.setButton.onClick.Invoke(); }
                else ((UserProfileReferralCodePanel)shown).cancelButton.onClick.Invoke();
            }
            Assert.True(AtMainMenu());
        }

        // The player taps a game's icon in the main menu's grid (its button: MainMenuGameIconButton.ButtonClick): its info card opens.
        protected PanelGameInfo OpenGameCard(string game)
        {
            MainMenuGameIconButton tile = null;
            Assert.True(EngineHost.RunUntil(() => (tile = UnityEngine.Object.FindObjectsByType<MainMenuGameIconButton>(FindObjectsSortMode.None)
                .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.name == game)) != null, Frames));
            GameStart.Tap(tile.button.gameObject);
            Assert.True(EngineHost.RunUntil(() => Logged("GameInfo:" + game + ":Start"), Frames));
            EngineHost.Step();
            return UiManager.Instance.Panels.OfType<PanelGameInfo>().First();
        }

        // The player taps a game's tile in the games tab's online list (GameInfoPrefab.Click): the game's rooms show.
        protected static RoomPanel OpenRooms(string game)
        {
            GameInfoPrefab tile = null;
            Assert.True(EngineHost.RunUntil(() => (tile = UnityEngine.Object.FindObjectsByType<GameInfoPrefab>(FindObjectsSortMode.None)
                .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.name == game + " 32")) != null, Frames));
            tile.GetComponent<Button>().onClick.Invoke();
            Assert.True(Shows(PanelType.PanelRoom100));
            EngineHost.Step();
            return UiManager.Instance.Panels.OfType<RoomPanel>().First();
        }

        // Online as a player: the game card's Online button starts a quick match, which the server fills with bots; the
        // game's scene then loads with the room the client holds.
        protected Room QuickMatch(string game)
        {
            UiManager.Instance.Panels.OfType<PanelQuickMatch>().First().WaitTimeToFillFullBot = 1f;
            Assert.True(EngineHost.RunUntil(() => NetworkConnectionCheck.Instance.IsOnline, Frames));
            OpenGameCard(game).onlineButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName(game).isLoaded, Frames * 2));
            return SelvoroManager.Instance.gamesManager.ActiveRoom;
        }

        // Online as a viewer: a game another user runs on the server with bots in the other chairs, from the games tab's
        // running games, the room's item and Enter; the game's scene then loads with the room the client holds.
        protected Room WatchRunning(string game, int seats = 2)
        {
            Game online = SelvoroManager.Instance.userData.ServerGames.First(g => g.Name == game && g.GameMode == 32);
            int other = (int)server.State.NewUser("device-other")["Id"];
            var running = new GameServer.Room { Id = (int)server.State.NextId(), GameId = online.Id, OwnerId = other, Started = true, StartedAt = DateTime.UtcNow,
                Info = new System.Text.Json.Nodes.JsonObject { ["MaxPlayerNumber"] = 1 << seats, ["GameRound"] = 1, ["IsPrivate"] = false, ["IsQuickMatch"] = false, ["RoomLevel"] = 1, ["StarterUserId"] = other, ["StarterChairNum"] = 0 } };
            foreach (int u in new[] { other, 901, 902, 903 }.Take(seats))
            {
                running.Members.Add(u); running.Chairs[u] = running.Members.Count - 1; running.Seated.Add(u); running.Ready.Add(u); running.Entered[u] = DateTime.UtcNow;
            }
            lock (server.State.Gate) server.State.Rooms[running.Id] = running;
            OpenRooms(game).runningGameButton.onClick.Invoke();
            RoomItem item = null;
            Assert.True(EngineHost.RunUntil(() => (item = UnityEngine.Object.FindObjectsByType<RoomItem>(FindObjectsSortMode.None)
                .FirstOrDefault(i => i.gameObject.activeInHierarchy && i.name == "Room: " + running.Id)) != null, Frames));
            EngineHost.Step();
            item.roomItemButton.onClick.Invoke();
            EngineHost.Step();
            UiManager.Instance.Panels.OfType<PanelEnterRunningGame>().First().runningGameEnterConfirmButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName(game).isLoaded, Frames));
            return SelvoroManager.Instance.gamesManager.ActiveRoom;
        }

        protected const int Frames = 60 * 30;
    }
}
