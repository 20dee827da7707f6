using System.Linq;
using System.Text.Json.Nodes;
using Program.Tests.Start;
using UnityEngine;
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
    }
}
