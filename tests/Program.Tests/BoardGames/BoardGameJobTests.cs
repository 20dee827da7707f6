using System.Linq;
using Program.Tests.Start;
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

        // The game's info card as its main-menu tile opens it (MainMenuGameIconButton.ButtonClick with the tile's
        // online/offline pair, PanelGameIcons.cs:64-108), its offline button, the room config's confirm (optionally
        // choosing the number of players first).
        static void OpenOffline(string game, int players = 0)
        {
            var games = SelvoroManager.Instance.userData.ServerGames.Where(g => g.Name == game).ToList();
            var tile = new GameListForShow { Id = games[0].Id, Name = game, Icon = games[0].Icon, State = games[0].State, Priority = games[0].Priority,
                gameOnline = games.First(g => g.GameMode == 32), gameOffline = games.First(g => g.GameMode == 2) };
            PanelGameInfo info = Panel<PanelGameInfo>();
            info.gameObject.SetActive(true);
            info.SetData(tile);
            EngineHost.Step();
            info.offlineButton.onClick.Invoke();
            RoomConfigPanel config = null;
            Assert.True(EngineHost.RunUntil(() => (config = Panel<RoomConfigPanel>()).isActiveAndEnabled, Frames));
            EngineHost.Step();
            if (players > 0)
                config.maxPlayerNumberItemDropdown.value = config.maxPlayerNumberItemDropdown.options.FindIndex(o => o.text == players.ToString());
            config.confirmButton.onClick.Invoke();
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
            // The player (O) takes a free cell of the first line still open to it whenever it is its turn and
            // the board is not blocked; the bot (X) answers; one round decides the match.
            bool Ended() => m.OfflineLogic.FinishGame != 2;
            int moves = 0;
            while (!Ended() && moves < 40)
            {
                Assert.True(EngineHost.RunUntil(() => Ended() || m.Turn == TikTokToeLogic.mode.O && !m.TableBlocker.activeSelf
                    && !m.TurnPanel.gameObject.activeSelf, Frames));
                if (Ended()) break;
                var board = m.OfflineLogic.Cells;
                byte pick = m.OfflineLogic.winModles.Where(l => l.All(c => board[c] != 1)).SelectMany(l => l).Concat(Enumerable.Range(0, 9).Select(i => (byte)i))
                    .First(c => board[c] == 2);
                m.cells[pick].OnClick();
                moves++;
                EngineHost.RunUntil(() => Ended() || m.Turn != TikTokToeLogic.mode.O, 30);
            }
            Assert.True(Ended());
            Assert.True(EngineHost.RunUntil(() => m.VectoryPanel.activeSelf && m.vectory.ExitBTN.activeSelf, Frames));
            Assert.Equal(m.OfflineLogic.FinishGame == 0 ? "شما بردید" : "شما باختید", m.vectory.StateText.text);
        }
    }
}
