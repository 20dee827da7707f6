using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameServer;
using Program.Tests.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Lobby
{
    // N7-N10: what the game scenes share (result, menu, timer, chat, voice, loading screens), from the start.
    public sealed class InGameTests : StartSession
    {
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
