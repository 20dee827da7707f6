using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Program.Tests.Start;
using ProgramStart;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Ui
{
    // U1-U7: screens, popups, sound, language, tutorials, logging, rate-us and share, from the start as the player runs them.
    public sealed class UiJobTests : StartSession
    {
        /// <summary>
        /// First throws when UiManager.Panels holds no panel of type T, so a missing panel fails
        /// the test at once instead of yielding null.
        /// </summary>
        static T Panel<T>() where T : PanelBase => UiManager.Instance.Panels.OfType<T>().First();

        // The main menu on screen with its listeners (added in Start), as a player finds it.
        static MainMenuPanel Menu()
        {
            // This step lets MainMenuPanel's Start run, so its button listeners exist before any
            // test invokes them.
            EngineHost.Step();
            return Panel<MainMenuPanel>();
        }

        // Main menu, its side menu, then the settings item: the settings hub, its listeners added a frame later.
        static PanelSettingApplication OpenSettings(MainMenuPanel menu)
        {
            menu.menuButton.onClick.Invoke();
            menu.menuItemSettingButton.onClick.Invoke();
            // Shows reads UiManager's active panel with no frame stepped, so the hub must take the
            // screen within the click itself.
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
            // Two passes: the first Escape opens the side menu (open is true) and the second
            // closes it (false). Both times the main menu stays the active panel, so the back key
            // only works the side menu here.
            foreach (bool open in new[] { true, false })
            {
                Input.PressKey(KeyCode.Escape);
                EngineHost.Step();
                Assert.Equal(open, menu.mainMenuMenuPanel.activeSelf);
                Assert.True(Shows(PanelType.PanelMainMenu20));
            }
            // The back key on the own profile returns to the main menu, which is then the screen in front.
            menu.menuButton.onClick.Invoke();
            menu.menuItemProfileButton.onClick.Invoke();
            Assert.True(Shows(PanelType.PanelUserProfile200));
            // The step lets the profile panel finish its Start before Escape is read, as a
            // player's key would arrive.
            EngineHost.Step();
            Input.PressKey(KeyCode.Escape);
            EngineHost.Step();
            Assert.True(AtMainMenu());
        }

        [Fact]
        public void U2_the_exit_dialog_closes_on_its_button_and_the_popup_self_test_passes()
        {
            Boot(Serve());
            PlayToMainMenu();
            Button no = OpenExitDialog(Menu());
            // Popups() lists each dialog's message followed by its button labels in brackets, so
            // this proves the exit question shows with its no button.
            Assert.Contains("می خواهید خارج شوید؟ [خیر] ", GameStart.Popups());
            no.onClick.Invoke();
            // Closing can take frames, so the wait needs both an empty popup text and no active
            // dialog in PopupManager.
            Assert.True(EngineHost.RunUntil(() => GameStart.Popups() == "" && !PopupManager.Instance.HasActiveDialog(), Frames));
            // The popup self-test, added and run by the console's developer lines.
            Assert.True(GameStart.DevCommand("add", "add PopupTestManager"));
            EngineHost.Step();
            Assert.True(GameStart.DevCommand("menu", "menu PopupTestManager Run All Tests"));
            // The self-test logs a "Total: " summary last; a zero failure count and no "[FAIL]"
            // line together mean every case passed.
            Assert.True(EngineHost.RunUntil(() => Logged("Total: "), Frames));
            Assert.True(Logged("Failed: 0"));
            Assert.False(Logged("[FAIL]"));
            // A dialog that starts hidden shows the message it is first given: its Awake runs on that first activation.
            var hidden = new GameObject("Dialoge");
            hidden.SetActive(false);
            hidden.AddComponent<Animator>();
            Dialoge dialoge = hidden.AddComponent<Dialoge>();
            dialoge.ShowDialoge("خوش آمدی");
            // The text must equal exactly what ShowDialoge received, so an Awake that reset
            // txtMessage after the call would fail here.
            Assert.Equal("خوش آمدی", dialoge.txtMessage.text);
        }

        // The main menu's menu, its exit item: the exit dialog's "no" button once the dialog shows.
        static Button OpenExitDialog(MainMenuPanel menu)
        {
            menu.menuButton.onClick.Invoke();
            menu.menuItemExitButton.onClick.Invoke();
            Button no = null;
            // DialogButton returns null until a visible dialog has a button with that label, so
            // RunUntil retries each frame and the assignment keeps the button once found.
            Assert.True(EngineHost.RunUntil(() => (no = DialogButton("خیر")) != null, Frames));
            return no;
        }

        /// <summary>
        /// Find takes a slash path relative to owner, such as "dialogBox/nextButton" under the
        /// tutorial manager. A missing child gives a null Transform, and the GetComponent call on
        /// it throws.
        /// </summary>
        static T Child<T>(Component owner, string name) => owner.transform.Find(name).GetComponent<T>();

        /// <summary>
        /// A field missing from the user's server record makes the ?. chain null, and null compares
        /// unequal to both true and false, so an unsaved setting never passes either check.
        /// </summary>
        bool ServerUser(string field, bool value)
            => ServerState.Get(server.State.Users[SelvoroManager.Instance.userData.user.Id], field)?.GetValue<bool>() == value;

        [Fact]
        public void U3_music_and_effects_play_from_the_database_and_the_sound_page_shows_and_saves_the_settings()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            // The database's tracks: shuffled from the start, then the main menu's own.
            Assert.True(EngineHost.RunUntil(() => SoundManager.Instance.IsMusicPlaying && SoundManager.Instance.CurrentMusicItem != null, Frames));
            // A type asked for again after a shuffle of all types takes over from the shuffle, which was on that type's track.
            AudioSource musicSource = SoundManager.Instance.GetComponent<AudioSource>();
            // MainMenu music, then a shuffle of all types, then MainMenu again: the last request
            // must replace the shuffle so the source loops the MainMenu clip.
            SoundManager.Instance.PlayBackgroundMusic(MusicType.MainMenu, false);
            SoundManager.Instance.PlayBackgroundMusicShuffle();
            SoundManager.Instance.PlayBackgroundMusic(MusicType.MainMenu, false);
            // RunUntil serves as a timed wait here; its result is not asserted, and it only lets
            // frames run for 2.5 real seconds before the source is inspected.
            float until = Time.realtimeSinceStartup + 2.5f;
            EngineHost.RunUntil(() => Time.realtimeSinceStartup > until, Frames);
            Assert.True(musicSource.isPlaying && musicSource.loop && musicSource.clip.name == "MainMenu");
            menu.menuButton.onClick.Invoke();
            Assert.Contains(SoundManager.Instance.GetComponentsInChildren<AudioSource>(), a => a.isPlaying && a.clip.name == "ButtonClick");
            // Taps at once each sound from their own source, also past the pool's first five.
            for (int tap = 0; tap < 6; tap++) menu.menuButton.onClick.Invoke();
            // The single tap above plus six here gives 1 + 6 = 7 ButtonClick sources playing at
            // once, two more than the pool's first five.
            Assert.Equal(7, SoundManager.Instance.GetComponentsInChildren<AudioSource>().Count(a => a.isPlaying && a.clip.name == "ButtonClick"));
            menu.menuItemSoundOffButton.onClick.Invoke();
            // The side menu's sound-off item must reach the server, which then stores SoundEffect
            // as false.
            Assert.True(EngineHost.RunUntil(() => ServerUser("SoundEffect", false), Frames));
            OpenSettings(menu).BtnSoundSetting.onClick.Invoke();
            var page = Panel<PanelSoundSetting>();
            Toggle music = Child<Toggle>(page, "toggleSound"), effects = Child<Toggle>(page, "toggleSoundSFX");
            // Effects is forced on by hand; the wait proves the page rewrites both toggles from
            // the saved state: effects off from the side menu, music still on.
            effects.isOn = true;
            Assert.True(EngineHost.RunUntil(() => !effects.isOn && music.isOn, Frames));
            // Each tap flips its toggle, turning music off and effects on. Saving must then store
            // Music false and SoundEffect true on the server and bring the music volume to 0.
            GameStart.Tap(music.gameObject);
            GameStart.Tap(effects.gameObject);
            page.BtnSaveSetting.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => ServerUser("Music", false) && ServerUser("SoundEffect", true), Frames));
            Assert.Equal(0f, SoundManager.Instance.GetMusicVolume());
        }

        [Fact]
        public void U4_the_language_chosen_in_the_settings_is_kept_across_starts()
        {
            Boot(Serve());
            PlayToMainMenu();
            // The games tab's tiles take their labels from the shipped string table, in the chosen language.
            Assert.True(EngineHost.RunUntil(() => GameStart.Screen().Contains("\"دوز تعداد بازی 0 تعداد برد 0 0\""), Frames));
            OpenSettings(Menu()).BtnTimeAndLanguageSetting.onClick.Invoke();
            Assert.True(Shows(PanelType.Panel_LanguageSetting));
            Dropdown languages = Child<Dropdown>(Panel<PanelLanguageSetting>(), "dropdownLanguage");
            // Waits at most 10 frames for the two options. Index 0 is the starting locale, and
            // setting index 1 switches SelectedLocale to "en" with no frame stepped.
            Assert.True(EngineHost.RunUntil(() => languages.options.Count == 2, 10));
            Assert.Equal(0, languages.value);
            languages.value = 1;
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            // The page shows itself again on a choice; back still leads to the hub, not to the page.
            Panel<PanelLanguageSetting>().BtnGoBack.onClick.Invoke();
            Assert.True(Shows(PanelType.Panel_Setting));
            GameStart.Tap(Panel<PanelSettingApplication>().BtnGoBack.gameObject);
            Assert.True(EngineHost.RunUntil(() => GameStart.Screen().Contains("\"Tic-Tac-Toe Played 0 Won 0 0\""), Frames));
            // Unload and Boot on the same server and the same data folder, so the choice can only
            // come back from what the first start stored. The locale is checked right after Boot,
            // before the menu shows.
            GameStart.Unload();
            Boot(server);
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
            PlayToMainMenu();
            OpenSettings(Menu()).BtnTimeAndLanguageSetting.onClick.Invoke();
            languages = Child<Dropdown>(Panel<PanelLanguageSetting>(), "dropdownLanguage");
            Assert.True(EngineHost.RunUntil(() => languages.options.Count == 2, 10));
            Assert.Equal(1, languages.value);
        }

        [Fact]
        public void U5_a_new_player_gets_the_welcome_tutorial_from_its_csv_once_a_tap_a_step()
        {
            Boot(Serve());
            PlayToMainMenu();
            Transform tutorial = TutorialManager.Instance.transform;
            RTLTMPro.RTLTextMeshPro text = Child<RTLTMPro.RTLTextMeshPro>(tutorial, "dialogBox/dialogText");
            Button next = Child<Button>(tutorial, "dialogBox/nextButton");
            // Skip(1) drops the CSV's header; every remaining line is one step's full text,
            // expected in file order.
            string[] steps = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Tutorials", "welcome.csv")).Skip(1).ToArray();
            // A key pressed while the overlay fades in, before the first step shows, moves no step.
            Assert.True(EngineHost.RunUntil(() => TutorialManager.Instance.IsTutorialActive, Frames));
            Input.PressKey(KeyCode.Space);
            EngineHost.Step();
            foreach (string step in steps)
            {
                // The step types itself out; the first tap shows it whole, the second goes on.
                Assert.True(EngineHost.RunUntil(() => text.text == step && next.gameObject.activeInHierarchy, Frames));
                // Popups() shows the step text, then the bracketed button label, then that
                // button's scene path under TutorialManager.
                Assert.Contains(step + " [nextButton] TutorialManager/dialogBox/nextButton", GameStart.Popups());
                for (int tap = 0; tap < 2; tap++)
                {
                    Assert.Equal(step, text.text);
                    // On tap 0 the text is still typing, so fewer than step.Length characters are
                    // visible. After that first tap all of them show, so the second tap is the one
                    // that moves on.
                    Assert.Equal(tap == 1, text.maxVisibleCharacters >= step.Length);
                    // A tap: the press reaches Input on one frame, the button's onClick on the release a frame later.
                    Input.ClickMouse(0, Vector2.zero);
                    EngineHost.Step();
                    next.onClick.Invoke();
                    EngineHost.Step();
                }
            }
            Assert.True(EngineHost.RunUntil(() => !TutorialManager.Instance.IsTutorialActive, Frames));
            Assert.True(TutorialManager.Instance.IsTutorialCompleted("welcome"));
            Assert.False(Child<Transform>(tutorial, "tutorialCanvas").gameObject.activeSelf);
        }

        [Fact]
        public void U5_help_on_a_games_info_card_shows_that_games_pages_and_pages_through_them()
        {
            Boot(Serve());
            PlayToMainMenu();
            var help = Panel<TutorialPanel>();
            foreach (string game in new[] { "Backgammon", "Dooz" })
            {
                PanelGameInfo info = OpenGameCard(game);
                info.helpButton.onClick.Invoke();
                Assert.True(Shows(PanelType.PanelTutorial80) && info.gameObject.activeSelf);
                // The game's id comes from the server catalog for game mode 32, the mode OpenRooms
                // and WatchRunning also use; it selects that game's tutorial pages.
                int id = (int)server.State.Catalog["game"]["Games"].AsArray().First(g => (string)g["Name"] == game && (int)g["GameMode"] == 32)["Id"];
                GameObject[] pages = help.tutorialData.Single(d => d.gameId == id).pageGameObject;
                // Each pair is the button pressed and the page expected after it. Trace: start 0,
                // next 1, last 2, next at the end stays 2, prev 1, first 0, prev at the start
                // stays 0.
                foreach ((Button button, int page) in new[] { (null, 0), (help.nextButton, 1), (help.lastButton, 2), (help.nextButton, 2),
                             (help.prevButton, 1), (help.firstButton, 0), (help.prevButton, 0) })
                {
                    button?.onClick.Invoke();
                    // Exactly one page across every game's tutorial data may be active, so the
                    // other game's pages must stay hidden.
                    Assert.Equal(new[] { pages[page] }, help.tutorialData.SelectMany(d => d.pageGameObject).Where(p => p.activeSelf));
                    // The counter is the page index plus one over three, e.g. "2/3" on page 1.
                    Assert.Equal(page + 1 + "/3", help.tutorialPageCounter.text);
                }
                help.backButton.onClick.Invoke();
                Assert.False(help.gameObject.activeSelf);
                info.closeButton.onClick.Invoke();
                Assert.False(info.gameObject.activeSelf);
            }
        }

        [Fact]
        public void U6_logs_go_to_the_console_the_days_file_and_the_in_game_console()
        {
            Boot(Serve());
            PlayToMainMenu();
            Assert.True(Logged("Get user data from server"));
            // The day's log file is named by the local date in yyyy-MM-dd form under
            // persistentDataPath's SelvoroLogs folder.
            string file = Path.Combine(Application.persistentDataPath, "SelvoroLogs", "SelvoroLog_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            Assert.True(EngineHost.RunUntil(() => File.Exists(file) && Read(file).Contains("Get user data from server"), Frames));
            var console = UnityEngine.Object.FindFirstObjectByType<SelvoroInGameConsole>();
            // _show is private, so reflection reads whether the console is drawn; BackQuote must
            // flip it from false to true.
            var shown = typeof(SelvoroInGameConsole).GetField("_show", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Assert.False((bool)shown.GetValue(console));
            Input.PressKey(KeyCode.BackQuote);
            EngineHost.Step();
            Assert.True((bool)shown.GetValue(console));
            // The console lists the latest lines (the history keeps a bounded number of them).
            SelvoroLog.Log("U6 console line");
            Assert.True(EngineHost.RunUntil(() => SelvoroLogSystem.Instance.GetLogHistory().Any(e => e.message.Contains("U6 console line")), Frames));
            // On screen it is a part of its own: typed into, its filter keeps the matching line alone; its Close hides it.
            GUI.Type(GameStart.GuiControl("SelvoroInGameConsole/TextField"), "u6 console");
            EngineHost.Step();
            // The console draws as its own part of the screen text, one line starting with its
            // name.
            string part = GameStart.Screen().Split('\n').First(l => l.StartsWith("SelvoroInGameConsole: "));
            Assert.Contains("U6 console line", part);
            // Each entry begins with "| [" and an hh:mm time, so exactly one match means the
            // lowercase filter "u6 console" left the matching line alone.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(part, @"\| \[\d\d:\d\d"));
            GUI.Press(GameStart.GuiControl("SelvoroInGameConsole/Close"));
            EngineHost.Step();
            Assert.DoesNotContain("SelvoroInGameConsole", GameStart.Screen());
        }

        static string Read(string file)
        {
            // Sharing ReadWrite and Delete lets this reader open the file while the log system
            // still holds it open for writing.
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void U7_after_enough_games_the_menu_asks_for_a_rating_and_share_copies_the_invitation()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            RateUsPopup rate = Panel<RateUsPopup>();
            Assert.False(rate.askFeelingPopup.activeSelf);
            // Seven games played (the count the game keeps as each match starts); the prompt comes when the menu shows again.
            SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter = 7;
            OpenSettings(menu).BtnGoBack.onClick.Invoke();
            Assert.True(AtMainMenu() && rate.askFeelingPopup.activeSelf);
            rate.askFeelingBackgroundButton.onClick.Invoke();
            Assert.False(rate.askFeelingPopup.activeSelf);
            // A tap beside the prompt counts as later: the counter becomes 1 and is saved, as a
            // fresh FileManager reads back from the local data file.
            Assert.Equal(1, new FileManager().LoadLocalDataFromFile().rateUsLaterCounter);
            menu.menuButton.onClick.Invoke();
            menu.menuItemShareButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => GameStart.Popups().Contains("متن اشتراک گزاری کپی شد"), Frames));
            // The copied invitation text carries the player's referral code.
            Assert.Contains(SelvoroManager.Instance.userData.user.ReferralCode, UniClipboard.GetText());
        }

        [Fact]
        public void The_back_key_is_left_to_an_open_dialog_and_backspace_to_a_selected_text_field()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            Button no = OpenExitDialog(menu);
            // The side menu stays open under the dialog; the back key neither closes it nor the dialog.
            Press(KeyCode.Escape);
            Assert.True(menu.mainMenuMenuPanel.activeSelf);
            Assert.True(PopupManager.Instance.HasActiveDialog());
            no.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => !PopupManager.Instance.HasActiveDialog(), Frames));
            menu.menuBackgroundCloseButton.onClick.Invoke();
            // FindObjectsInactive.Include lets this select an InputField even when it is inactive.
            // Backspace must then leave the closed side menu closed, while Escape still opens it.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(UnityEngine.Object.FindFirstObjectByType<InputField>(FindObjectsInactive.Include).gameObject);
            Press(KeyCode.Backspace);
            Assert.False(menu.mainMenuMenuPanel.activeSelf);
            Press(KeyCode.Escape);
            Assert.True(menu.mainMenuMenuPanel.activeSelf);
        }

        /// <summary>
        /// The key reaches Input, and one step lets that frame's updates read it.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.PressKey(key);
            EngineHost.Step();
        }

        [Fact]
        public void The_sound_page_shows_each_saved_setting_as_it_is_and_an_unset_one_on()
        {
            Boot(Serve());
            PlayToMainMenu();
            PanelSettingApplication hub = OpenSettings(Menu());
            var page = Panel<PanelSoundSetting>();
            Toggle music = Child<Toggle>(page, "toggleSound");
            // Before each opening the toggle is set opposite to the expected display. For example,
            // false is preset on and expected off, while null is preset off and expected on. So
            // every pass proves the page rewrote it from the server's Music field, with an unset
            // value reading as on.
            foreach (bool? saved in new bool?[] { false, null, true, false })
            {
                server.State.Users[SelvoroManager.Instance.userData.user.Id]["Music"] = saved;
                music.isOn = saved == false;
                hub.BtnSoundSetting.onClick.Invoke();
                // The failure message names the saved value, since the same assertion runs for
                // each pass.
                Assert.True(EngineHost.RunUntil(() => music.isOn == (saved != false), Frames), saved?.ToString() ?? "null");
                page.BtnGoBack.onClick.Invoke();
            }
        }

        [Fact]
        public void The_rating_prompt_waits_for_more_games_after_each_later_and_stops_after_no_or_a_rating()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = Menu();
            RateUsPopup rate = Panel<RateUsPopup>();
            LocalData local = SelvoroManager.Instance.userData.localData;
            // Rows are (later, played, rated, asks). With no laters the prompt asks at 7 games but
            // not 6; after one later it asks at 14 but not 13; after two it asks at 33. A later
            // count of -1 and a rated player are never asked, even at 100.
            foreach ((int later, int played, bool rated, bool asks) in new[] { (0, 6, false, false), (0, 7, false, true), (1, 13, false, false),
                         (1, 14, false, true), (2, 33, false, true), (-1, 100, false, false), (0, 100, true, false) })
            {
                (local.rateUsLaterCounter, local.rateUsGamePlayedCounter, local.rateUs) = (later, played, rated);
                // The menu shown again (settings, then back) asks; a tap beside the prompt closes it.
                OpenSettings(menu).BtnGoBack.onClick.Invoke();
                Assert.True(asks == rate.askFeelingPopup.activeSelf, $"{later} {played} {rated}");
                // Closing as later changes the later counter, but the next row assigns all three
                // fields again, so the rows do not affect each other.
                if (asks) rate.askFeelingBackgroundButton.onClick.Invoke();
            }
        }

        [Fact]
        public void The_console_shows_the_no_internet_dialog_with_the_path_of_its_offline_button()
        {
            Boot(Serve());
            PlayToMainMenu();
            // The server object is kept, disposed after unloading, and booted against again, so
            // the start meets closed ports and shows the no-internet dialog.
            var stopped = server;
            GameStart.Unload();
            Stop();
            Boot(stopped);
            string shown = "";
            Assert.True(EngineHost.RunUntil(() => (shown = GameStart.Popups()).Contains("[آفلاین] "), Frames));
            // The button's scene path follows the bracketed offline label up to the next space;
            // GameObject.Find resolves it, and that button must lead to the main menu.
            string path = shown.Split("[آفلاین] ")[1].Split(' ')[0];
            GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
        }
    }
}
