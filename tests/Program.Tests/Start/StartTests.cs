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
    // S1-S3: the start's own scene on the engine's frame loop, against the game server's stand-in on free
    // loopback ports (the Local environment is pointed at them), acting as the player does.
    [Collection("Engine")]
    public sealed class StartTests : IDisposable
    {
        readonly string data = Directory.CreateTempSubdirectory("start-").FullName;
        readonly List<string> log = new List<string>();
        StandInServer server;

        public StartTests() => Application.logMessageReceived += OnLog;

        void OnLog(string message, string stack, LogType type) { lock (log) log.Add(message); }

        public void Dispose()
        {
            GameStart.Unload();
            Application.logMessageReceived -= OnLog;
            Stop();
            Directory.Delete(data, true);
        }

        // The server starts and stops off the loop's thread, so that none of its awaits waits for the loop.
        StandInServer Serve() => server = Task.Run(() => StandInServer.StartAsync(0, 0, 0)).Result;
        void Stop() { if (server != null) Task.Run(() => server.DisposeAsync().AsTask()).Wait(); server = null; }

        void Boot(StandInServer s)
        {
            GameStart.Configure(data);
            GameStart.BuildFirstScene(network =>
            {
                ServerEnvironmentConfig local = network.ActiveEnvironment;
                local.WebApi.Port = s.WebApiPort.ToString();
                local.Socket.Port = s.SocketPort.ToString();
                local.Asset.Port = s.AssetPort.ToString();
            });
        }

        static bool Shows(PanelType panel) => UiManager.Instance && UiManager.Instance.ActivePanel?.typePanel == panel;

        // The main menu is the panel on screen (ShowPanel hid the others). Its OnEnable opens the rate-us panel over
        // it at once (MainMenuPanel.cs:319), which asks nothing before games are played, so that one is the active panel.
        static bool AtMainMenu() => UiManager.Instance && UiManager.Instance.Panels.All(p => p.gameObject.activeSelf
            == (p.typePanel == PanelType.PanelMainMenu20 || p.typePanel == PanelType.PopupRateUs23 && Shows(PanelType.PopupRateUs23)));

        // The visible dialog's button labelled so (the label is the button's sibling text "buttonNText").
        static Button DialogButton(string label)
        {
            DialogPopup dialog = UnityEngine.Object.FindObjectsByType<DialogPopup>(FindObjectsSortMode.None).FirstOrDefault(d => d.IsVisible);
            RTLTextMeshPro text = dialog?.GetComponentsInChildren<RTLTextMeshPro>(true).FirstOrDefault(t => t.text == label && t.name.EndsWith("Text"));
            return text == null ? null : dialog.transform.Find(text.name.Substring(0, text.name.Length - 4))?.GetComponent<Button>();
        }

        bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

        // The player's way to the main menu: a new account names itself (207) and skips the referral code (208).
        static void PlayToMainMenu()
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

        const int Frames = 60 * 30;

        [Fact]
        public void S1_boots_online_to_the_main_menu()
        {
            Boot(Serve());
            PlayToMainMenu();
            SelvoroManager selvoro = SelvoroManager.Instance;
            Assert.False(string.IsNullOrEmpty(selvoro.userData.token?.AccessToken));
            Assert.True(server.IsConnected(selvoro.userData.user.Id));
            Assert.True(Network.SocketService.Instance.State.IsAuthenticated);
            foreach (string step in new[] { "Internet Connect", "Get version data", "User is login", "Get user data from server",
                         "Get Server Time", "Get bot list from server", "Get games data from server", "Get UserMainUnit data from server",
                         "connect to socket and authenticate" })
                Assert.True(Logged(step), step);
            Assert.True(EngineHost.RunUntil(() => Logged("[InboxBannerAutoShower] inbox row"), Frames));
        }

        [Fact]
        public void S2_starts_offline_from_what_the_online_run_saved()
        {
            Boot(Serve());
            PlayToMainMenu();
            int userId = SelvoroManager.Instance.userData.user.Id;
            StandInServer stopped = server;
            GameStart.Unload();
            Stop();
            Boot(stopped);
            Button offline = null;
            Assert.True(EngineHost.RunUntil(() => (offline = DialogButton("آفلاین")) != null, Frames));
            offline.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
            Assert.Equal(userId, SelvoroManager.Instance.userData.user.Id);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void S3_a_newer_release_brings_the_update_prompt_forced_or_not(bool force)
        {
            Serve().SetRelease("1.2.0", force);
            Boot(server);
            Button update = null;
            Assert.True(EngineHost.RunUntil(() => (update = DialogButton("بروزرسانی")) != null, Frames));
            Assert.Equal(force, DialogButton("خروج") != null);
            Assert.Equal(!force, DialogButton("بعدا") != null);
            int opened = Application.OpenedURLs.Count;
            update.onClick.Invoke();
            EngineHost.RunUntil(() => false, 5);
            Assert.Equal(opened + 1, Application.OpenedURLs.Count);
            Assert.True(Shows(PanelType.PanelFirstLoading10));
        }
    }
}
