using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameServer;
using Program.Tests.Start;
using ProgramStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Lobby
{
    // N7-N10: what the game scenes share (result, menu, timer, chat, voice, loading screens), from the start.
    public sealed class InGameTests : StartSession
    {
        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);

        // The player opens a game's card from the grid and plays online (a quick match a bot fills) or offline.
        void Play(string game, bool online)
        {
            if (online) QuickMatch(game);
            else
            {
                OpenGameCard(game).offlineButton.onClick.Invoke();
                EngineHost.Step();
                UiManager.Instance.Panels.OfType<RoomConfigPanel>().First(p => p.typePanel == PanelType.PanelRoomConfig102).confirmButton.onClick.Invoke();
                Assert.True(EngineHost.RunUntil(() => SceneManager.GetSceneByName(game).IsValid(), Frames));
            }
            EngineHost.Step();
        }

        [Theory]
        [InlineData("Backgammon", true)]
        [InlineData("Backgammon", false)]
        [InlineData("Spades", false)]
        public void N7_the_result_shows_its_rewards_and_the_menu_leaves_the_game(string game, bool online)
        {
            Boot(Serve());
            PlayToMainMenu();
            Play(game, online);
            int me = SelvoroManager.Instance.userData.user.Id;
            // While the game runs, offline too, the lobby's UI (its canvas with the bottom bar) is hidden.
            Assert.False(UiManager.Instance.gameObject.activeInHierarchy);
            // The game's network hands on the server's result; the result popup, the social screen's, waits for the player's return.
            SelvoroManager.Instance.userData.SetGameResult(new List<GameResult> { new GameResult { UserId = 901, GameState = GameResult.State.Lose },
                new GameResult { UserId = me, GameState = GameResult.State.Win, prizeGameResults = new List<PrizeGameResult> { new PrizeGameResult { MainUnitId = 1, Amount = 120 }, new PrizeGameResult { MainUnitId = 2, Amount = 5 } } } });
            var result = Find<GameResultPopup>();
            Assert.False(EngineHost.RunUntil(() => result.gameResultWinPopup.activeSelf, 60));
            // The in-game menu's exit asks first; leaving goes back to the main menu (online, the server's room is left).
            var menu = Find<MenuInGamePanel>();
            menu.openMenuPanelButton.onClick.Invoke();
            Assert.True(menu.menuInGamePanel.activeSelf);
            menu.exitButton.onClick.Invoke();
            Button leave = null;
            Assert.True(EngineHost.RunUntil(() => leave = DialogButton("خروج"), Frames));
            leave.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => !SceneManager.GetSceneByName(game).IsValid() && UiManager.Instance.gameObject.activeSelf
                && UiManager.Instance.Panels.First(p => p.typePanel == PanelType.PanelMainMenu20).gameObject.activeSelf, Frames));
            // Back on the menu the popup shows the player's prizes.
            Assert.True(EngineHost.RunUntil(() => result.gameResultWinPopup.activeInHierarchy, Frames));
            Assert.Equal("120", result.winPopupCoinText.text);
            Assert.Equal("5", result.winPopupGemText.text);
            // Once its fade-in has played, a tap on its close button flies the coins and the gems each to its wallet label and hides
            // it: each label counts up from the wallet less the prize to the wallet.
            Assert.True(EngineHost.RunUntil(() => result.gameResultWinPopupAnaimator.GetCurrentAnimatorStateInfo(0).IsName("GameResultWinPopupAnimationIdle"), Frames));
            MainMenuPanel main = UiManager.Instance.Panels.OfType<MainMenuPanel>().First();
            long Wallet(int unit) => SelvoroManager.Instance.userData.userMainUnit.First(u => u.IdMainUnit == unit).Amount ?? 0;
            HashSet<string> coins = new HashSet<string>(), gems = new HashSet<string>();
            GameStart.Tap(result.closeButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => !result.gameResultWinPopup.activeSelf, Frames));
            Assert.True(Logged("GameReward:End"));
            Assert.True(EngineHost.RunUntil(() =>
            {
                coins.Add(main.coinLabelText.text);
                gems.Add(main.diamondLabelText.text);
                return coins.Contains((Wallet(1) - 120).ToString()) && gems.Contains((Wallet(2) - 5).ToString()) && main.diamondLabelText.text == Wallet(2).ToString();
            }, Frames));
            // A result the server sends with no prize list shows its popup too, with no amounts.
            SelvoroManager.Instance.userData.SetGameResult(new List<GameResult> { new GameResult { UserId = me, GameState = GameResult.State.Lose, prizeGameResults = null } });
            Assert.True(EngineHost.RunUntil(() => result.gameResultLosePopup.activeInHierarchy, Frames));
            Assert.Equal("_", result.losePopupCoinText.text);
            if (online) Assert.True(EngineHost.RunUntil(() => { lock (server.State.Gate) return !server.State.Rooms.Values.Any(r => r.Members.Contains(me)); }, Frames));
        }

        // Each game's scene holds the in-game menu and the room chat its code reaches: Dooz's network and loading screen
        // (its chat field, its chat, sticker and exit buttons), Hokm's network (the chat, sticker and exit todos it lists)
        // and seats (their sticker bubbles), Snakes and Ladders' network (its chat field) and manager (the bubbles it finds by type).
        [Theory]
        [InlineData("Dooz")]
        [InlineData("Hokm")]
        [InlineData("SnakesAndLadders")]
        public void N7_N8_an_online_game_opens_its_menu_sends_a_chat_line_and_leaves(string game)
        {
            Boot(Serve());
            PlayToMainMenu();
            Play(game, true);
            int me = SelvoroManager.Instance.userData.user.Id;
            var menu = Find<MenuInGamePanel>();
            menu.openMenuPanelButton.onClick.Invoke();
            Assert.True(menu.menuInGamePanel.activeSelf);
            menu.closeMenuPanelButton.onClick.Invoke();
            var chat = Find<GamesChatManager>();
            chat.inputfield.text = "salam";
            chat.inputfield.onSubmit.Invoke("salam");
            Assert.True(EngineHost.RunUntil(() => chat.chatscene.content.GetComponentsInChildren<UIKit.Samples.ChatCell>(true).Any(c => c.userId == me), Frames));
            // The player's sticker shows on the player's own seat.
            var stickers = Find<Sticker_Manager>();
            byte chair = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.First(p => p.UserId == me).ChairNumber.Value;
            stickers.stickerSystem.stickerButtons[0].onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => stickers.PlayersStickerMessage.Any(m => m.MyPlayerIndex == chair && m.gameObject.activeSelf), Frames));
            menu.openMenuPanelButton.onClick.Invoke();
            menu.exitButton.onClick.Invoke();
            Button leave = null;
            Assert.True(EngineHost.RunUntil(() => leave = DialogButton("خروج"), Frames));
            leave.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => !SceneManager.GetSceneByName(game).IsValid()
                && UiManager.Instance.Panels.First(p => p.typePanel == PanelType.PanelMainMenu20).gameObject.activeInHierarchy, Frames));
            // The server has the player out of the room once the exit (173) reaches it.
            Assert.True(EngineHost.RunUntil(() => { lock (server.State.Gate) return !server.State.Rooms.Values.Any(r => r.Members.Contains(me)); }, Frames));
        }

        [Fact]
        public void N7_the_turn_countdown_runs_down_on_the_players_turn()
        {
            Boot(Serve());
            PlayToMainMenu();
            Play("Shelem", false);
            ShelemUIPlayer player = null;
            Assert.True(EngineHost.RunUntil(() => (player = ShelemUIManager.Instance?.players.FirstOrDefault(p => p.isTurn)) != null, Frames));
            // The turn's timer (the game's GamesTimer) fills the player's slider and runs it down from the server's turn time.
            Assert.True(EngineHost.RunUntil(() => player.timer.value > 0.1f, Frames));
            float start = player.timer.value;
            Assert.True(EngineHost.RunUntil(() => player.timer.value < start - 0.02f, Frames));
            Assert.True(player.timer.value > 0f && player.isTurn);
        }

        [Fact]
        public void N8_room_chat_shows_own_lines_others_stickers_and_reports_the_right_message()
        {
            Boot(Serve());
            PlayToMainMenu();
            Play("Backgammon", true);
            int me = SelvoroManager.Instance.userData.user.Id;
            Room room = SelvoroManager.Instance.gamesManager.ActiveRoom;
            // The player types a line: the server keeps it in the room's conversation and sends it back, and the chat shows it.
            var chat = Find<GamesChatManager>();
            chat.inputfield.text = "salam";
            chat.inputfield.onSubmit.Invoke("salam");
            UIKit.Samples.ChatCell cell = null;
            Assert.True(EngineHost.RunUntil(() => cell = chat.chatscene.content.GetComponentsInChildren<UIKit.Samples.ChatCell>(true).FirstOrDefault(), Frames));
            Assert.Equal(-room.Id, cell.ConversationId);
            // The bubble's report button opens the report menu, whose report button reports that message of that conversation.
            GameStart.Tap(cell.transform.Find("reportButton").gameObject);
            GameStart.Tap(GamesChatReport.instance.Parent.transform.Find("reportButton").gameObject);
            Assert.True(EngineHost.RunUntil(() => { lock (server.State.Gate) return server.State.Reports.Any(r => (long)r["messageId"] == cell.messageID && (long)r["conversationId"] == -room.Id); }, Frames));
            // A watcher comes in after the start (the player's room holds no present of it) and its line reaches the player's chat.
            int watcher;
            lock (server.State.Gate) { watcher = (int)server.State.NewUser("watcher")["Id"]; server.State.Rooms[(int)room.Id].Viewers.Add(watcher); }
            string line = Newtonsoft.Json.JsonConvert.SerializeObject(new Message { Id = 1, SenderId = watcher, SenderName = "user" + watcher, ConversationId = -room.Id, RoomId = room.Id, Body = "salam", SentAt = DateTime.UtcNow });
            server.SendAsync(me, Newtonsoft.Json.JsonConvert.SerializeObject(new { todo = 100101, state = new int[0], objectDataType = new[] { "Message" }, objectData = new[] { line } })).Wait();
            Assert.True(EngineHost.RunUntil(() => chat.chatscene.content.GetComponentsInChildren<UIKit.Samples.ChatCell>(true).Any(c => c.userId == watcher && c.nameText.text == "user" + watcher), Frames));
            EngineHost.RunUntil(() => false, 10);
            Assert.False(Logged("NullReferenceException"));
            // The bot's sticker (GamesSticker) shows on its seat.
            var stickers = Find<Sticker_Manager>();
            byte chair = room.Presents.First(p => p.UserId == 901).ChairNumber.Value;
            StickerMessage seat = stickers.PlayersStickerMessage[chair];
            var sticker = stickers.stickerSystem.sticker[0];
            string action = Newtonsoft.Json.JsonConvert.SerializeObject(new StickerAction { Id = sticker.Id, Name = sticker.Name, IdUser = 901, ChairNumber = chair, IdRoom = room.Id });
            server.SendAsync(me, Newtonsoft.Json.JsonConvert.SerializeObject(new { todo = 35, state = new[] { 710 }, objectDataType = new[] { "StickerAction" }, objectData = new[] { action } })).Wait();
            Assert.True(EngineHost.RunUntil(() => seat.gameObject.activeSelf && seat.sticker.sprite == sticker.sprite, Frames));
            // The player's own sticker from the sticker panel goes to the room and shows on the player's seat.
            stickers.stickerSystem.stickerButtons[0].onClick.Invoke();
            StickerMessage mine = stickers.PlayersStickerMessage[room.Presents.First(p => p.UserId == me).ChairNumber.Value];
            Assert.True(EngineHost.RunUntil(() => mine.gameObject.activeSelf && server.Received(me).Any(m => m.Contains("\"todo\":35")), Frames));
        }

        [Fact]
        public void N10_each_loading_screen_shows_the_icon_the_grid_downloaded_and_cached()
        {
            string assets = Path.Combine(data, "assets"), served = Path.Combine(assets, "games", "7.png");
            Directory.CreateDirectory(Path.GetDirectoryName(served));
            File.WriteAllBytes(served, new Texture2D(3, 5).EncodeToPNG());
            server = Task.Run(() => StandInServer.StartAsync(0, 0, 0, assets)).Result;
            Boot(server);
            PlayToMainMenu();
            // The grid's tile writes the cache; from then on only the cache holds the icon.
            string cached = Application.persistentDataPath + "\\\\games/7.png";
            Assert.True(EngineHost.RunUntil(() => File.Exists(cached), Frames));
            File.Delete(served);
            SelvoroManager.Instance.gamesManager.ActiveGame = SelvoroManager.Instance.userData.ServerGames.First(g => g.Id == 7);
            foreach (Type screen in new[] { typeof(backgamon_loading), typeof(HokmeLoading), typeof(uno_loading), typeof(Mafia_Loading),
                         typeof(MenschLoading), typeof(ShelemUILoading), typeof(SnakeAndLaddersLoading), typeof(TikTokToeLoading) })
            {
                var go = new GameObject(screen.Name);
                go.SetActive(false);
                Image icon = (Image)screen.GetField("icon").GetValue(go.AddComponent(screen));
                go.SetActive(true);
                Assert.True(EngineHost.RunUntil(() => icon.sprite && icon.sprite.texture.height == 5, 30), screen.Name);
                UnityEngine.Object.Destroy(go);
            }
        }
    }
}
