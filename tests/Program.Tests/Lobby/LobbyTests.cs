using System.Linq;
using System.Text.Json.Nodes;
using Program.Tests.Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.Lobby
{
    // N2-N6: the game grid, quick match, rooms and the room lobby, from the start against the server's stand-in.
    public sealed class LobbyTests : StartSession
    {
        static MainMenuGameIconButton Tile(string name) => Object.FindObjectsByType<MainMenuGameIconButton>(FindObjectsSortMode.None)
            .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.name == name);

        static T Panel<T>() where T : PanelBase => UiManager.Instance.Panels.OfType<T>().First();

        [Fact]
        public void N2_the_grid_shows_online_and_offline_only_games_and_their_info_cards()
        {
            Serve();
            // Dooz is offered offline only: its online entry leaves the catalog.
            JsonArray games = server.State.Catalog["game"]["Games"].AsArray();
            games.Remove(games.First(g => (string)g["Name"] == "Dooz" && (int)g["GameMode"] == 32));
            Boot(server);
            PlayToMainMenu();
            Assert.True(EngineHost.RunUntil(() => Tile("Dooz") && Tile("Backgammon"), Frames));
            var info = Panel<PanelGameInfo>();
            foreach (var (name, online) in new[] { ("Dooz", false), ("Backgammon", true) })
            {
                Tile(name).ButtonClick();
                Assert.True(EngineHost.RunUntil(() => Logged("GameInfo:" + name + ":Start"), Frames), name);
                Assert.True(info.gameObject.activeSelf && info.offlineButton.gameObject.activeSelf);
                Assert.Equal(online, info.onlineButton.gameObject.activeSelf);
                info.CloseButtonClick();
                EngineHost.RunUntil(() => false, 30);
            }
        }
    
        // The player opens a game's info card from the grid.
        PanelGameInfo OpenInfo(string name)
        {
            Assert.True(EngineHost.RunUntil(() => Tile(name), Frames));
            Tile(name).ButtonClick();
            Assert.True(EngineHost.RunUntil(() => Logged("GameInfo:" + name + ":Start"), Frames));
            EngineHost.Step();
            return Panel<PanelGameInfo>();
        }

        [Fact]
        public void N3_quick_match_waits_in_the_lobby_fills_with_bots_and_loads_the_game_scene()
        {
            Boot(Serve());
            PlayToMainMenu();
            PanelGameInfo info = OpenInfo("Backgammon");
            Panel<PanelQuickMatch>().WaitTimeToFillFullBot = 1f;
            Assert.True(EngineHost.RunUntil(() => NetworkConnectionCheck.Instance.IsOnline, Frames));
            info.onlineButton.onClick.Invoke();
            Assert.True(Shows(PanelType.PanelQuickMatch130));
            // The game's scene loads and the social UI is hidden over it.
            Assert.True(EngineHost.RunUntil(() => SceneManager.GetSceneByName("Backgammon").IsValid() && !UiManager.Instance.gameObject.activeSelf, Frames));
            GamesManager games = SelvoroManager.Instance.gamesManager;
            Assert.Equal(2, games.ActiveRoom.Presents.Count);
            Assert.Same(games.ActiveRoom, games.ActiveGame.room);
            Assert.NotNull(Object.FindFirstObjectByType<backgamon_manager>());
        }
    }
}
