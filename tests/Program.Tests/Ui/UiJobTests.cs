using System.Linq;
using Program.Tests.Start;
using ProgramStart;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Ui
{
    // U1-U7: screens, popups, sound, language, tutorials, logging, rate-us and share, from the start as the player runs them.
    public sealed class UiJobTests : StartSession
    {
        static T Panel<T>() where T : PanelBase => UiManager.Instance.Panels.OfType<T>().First();

        // The main menu on screen with its listeners (added in Start), as a player finds it.
        static MainMenuPanel Menu()
        {
            EngineHost.Step();
            return Panel<MainMenuPanel>();
        }

        // Main menu, its side menu, then the settings item: the settings hub, its listeners added a frame later.
        static PanelSettingApplication OpenSettings(MainMenuPanel menu)
        {
            menu.menuButton.onClick.Invoke();
            menu.menuItemSettingButton.onClick.Invoke();
            Assert.True(Shows(PanelType.Panel_Setting));
            EngineHost.Step();
            return Panel<PanelSettingApplication>();
        }

        [Fact]
        public void U1_back_returns_to_the_screen_before_and_the_back_key_works_the_menu()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            PanelSettingApplication hub = OpenSettings(menu);
            hub.BtnSoundSetting.onClick.Invoke();
            Assert.True(Shows(PanelType.Panel_SoundSetting));
            Panel<PanelSoundSetting>().BtnGoBack.onClick.Invoke();
            Assert.True(Shows(PanelType.Panel_Setting));
            hub.BtnGoBack.onClick.Invoke();
            Assert.True(AtMainMenu());
            foreach (bool open in new[] { true, false })
            {
                Input.PressKey(KeyCode.Escape);
                EngineHost.Step();
                Assert.Equal(open, menu.mainMenuMenuPanel.activeSelf);
                Assert.True(Shows(PanelType.PanelMainMenu20));
            }
        }

        [Fact]
        public void U2_the_exit_dialog_closes_on_its_button_and_the_popup_self_test_passes()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            menu.menuButton.onClick.Invoke();
            menu.menuItemExitButton.onClick.Invoke();
            Button no = null;
            Assert.True(EngineHost.RunUntil(() => (no = DialogButton("خیر")) != null, Frames));
            Assert.Contains("می خواهید خارج شوید؟ [خیر] ", GameStart.Popups());
            no.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => GameStart.Popups() == "" && !PopupManager.Instance.HasActiveDialog(), Frames));
            var selfTest = new GameObject("PopupTestManager").AddComponent<PopupTestManager>();
            EngineHost.Step();
            selfTest.RunAllTests();
            Assert.True(EngineHost.RunUntil(() => Logged("Total: "), Frames));
            Assert.True(Logged("Failed: 0"));
            Assert.False(Logged("[FAIL]"));
        }

        [Fact]
        public void The_console_shows_the_no_internet_dialog_with_the_path_of_its_offline_button()
        {
            Boot(Serve());
            PlayToMainMenu();
            var stopped = server;
            GameStart.Unload();
            Stop();
            Boot(stopped);
            string shown = "";
            Assert.True(EngineHost.RunUntil(() => (shown = GameStart.Popups()).Contains("[آفلاین] "), Frames));
            string path = shown.Split("[آفلاین] ")[1].Split(' ')[0];
            GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
        }
    }
}
