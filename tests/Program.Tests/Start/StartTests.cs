/*
 * Drives the game from boot as a player would, through the StartSession base's Boot, Serve,
 * PlayToMainMenu and Stop and its shared server field. Each test starts against a served server,
 * steps frames through EngineHost until a condition holds within Frames, then checks state kept by
 * singletons such as SelvoroManager and the socket service. S2 needs a fixed order: the online run
 * must reach the main menu before the unload and stop, so that what it saved is there for the
 * offline start.
 */
using System.Linq;
using GameServer;
using ProgramStart;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Start
{
    // S1-S3: from the start, acting as the player does.
    public sealed class StartTests : StartSession
    {
        [Fact]
        public void S1_boots_online_to_the_main_menu()
        {
            Boot(Serve());
            PlayToMainMenu();
            SelvoroManager selvoro = SelvoroManager.Instance;
            Assert.False(string.IsNullOrEmpty(selvoro.userData.token?.AccessToken));
            Assert.True(server.IsConnected(selvoro.userData.user.Id));
            Assert.True(Network.SocketService.Instance.State.IsAuthenticated);
            // Each startup step must have left its own log line; the step text is passed as the
            // failure message, so a failed assert names the step that never logged.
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
            // The same server object is passed to the second Boot after Stop, so the offline start
            // meets the server the online run used.
            StandInServer stopped = server;
            GameStart.Unload();
            Stop();
            Boot(stopped);
            Button offline = null;
            // The assignment inside the condition captures the button once the dialog shows;
            // RunUntil returns false when Frames run out, which fails the assert.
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
            // The count is taken before the click, so exactly one new opened URL can be traced to
            // the update button.
            int opened = Application.OpenedURLs.Count;
            update.onClick.Invoke();
            // A condition that is never true just steps five frames so the click's effects can
            // land; the result is ignored.
            EngineHost.RunUntil(() => false, 5);
            Assert.Equal(opened + 1, Application.OpenedURLs.Count);
            Assert.True(Shows(PanelType.PanelFirstLoading10));
        }
    }
}
