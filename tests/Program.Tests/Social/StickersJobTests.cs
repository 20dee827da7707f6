using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    // C2: the chat's sticker picker, from the start.
    public sealed class StickersJobTests : SocialSession
    {
        static StickerGridSlot Slot(StickerController picker, int id) => picker.GetComponentsInChildren<StickerGridSlot>()
            .FirstOrDefault(s => s.Id == id && s.gameObject.activeInHierarchy);

        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        [Fact]
        public void C2_the_picker_loads_the_catalog_buys_a_pack_and_sends_a_sticker_to_the_chat()
        {
            // The asset server serves the packs' and stickers' images (a 1x1 PNG each).
            string assets = Directory.CreateDirectory(Path.Combine(data, "assets", "stickers")).FullName;
            foreach (string image in new[] { "pack1", "pack2", "11", "12", "21", "22" })
                File.WriteAllBytes(Path.Combine(assets, image + ".png"), System.Convert.FromBase64String(Png));
            Boot(server = System.Threading.Tasks.Task.Run(() => GameServer.StandInServer.StartAsync(0, 0, 0, Path.GetDirectoryName(assets))).Result);
            var peer = new Peer(server, "peer");
            PlayToMainMenu();
            long id = peer.Call("POST", "/api/v2/conversations/instant", new JsonObject { ["userId"] = Me })["Id"].GetValue<long>();
            ChatPageController chat = Open(OpenChats(id), id);

            // The chat's sticker button opens the picker.
            ButtonOf(chat, "stickerButton").onClick.Invoke();
            StickerController picker = Object.FindFirstObjectByType<StickerController>();
            Assert.True(EngineHost.RunUntil(() => picker.HasLoaded, Frames));
            Assert.Equal(new[] { "Hello", "Party" }, picker.Packs.Select(p => p.name));
            Assert.Equal(new[] { "Love", "Happy" }, picker.Categories.Select(c => c.name));
            // The disk caches: the catalog, and the packs' images as they are shown.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "StickerCache", "catalog-normal.json")));
            Assert.True(EngineHost.RunUntil(() => Directory.Exists(Path.Combine(Application.persistentDataPath, "StickerImages"))
                && Directory.GetFiles(Path.Combine(Application.persistentDataPath, "StickerImages")).Length >= 2, Frames));

            // A sticker of the pack not bought is locked: tapped, it is not sent.
            Slot(picker, 2).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Slot(picker, 21) != null, Frames));
            Slot(picker, 21).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.False(Logged("ChatPage send start"));

            // Buys the priced pack: 50 coins go, and its stickers turn usable (no button calls the purchase: a direct call).
            long coins = Locked(s => s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 1)["Amount"].GetValue<long>());
            Assert.False(picker.FindPack(2).owned);
            _ = picker.PurchasePackAsync(2);
            Assert.True(EngineHost.RunUntil(() => picker.FindPack(2)?.owned == true && !picker.IsBusy, Frames));
            Assert.Equal(coins - 50, Locked(s => s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 1)["Amount"].GetValue<long>()));

            // Opens the pack's tab and sends one of its stickers to the open chat; it enters the recents.
            Slot(picker, 2).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Slot(picker, 21) != null, Frames));
            Slot(picker, 21).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.Messages[id].Any(m => m["sticker"]?["stickerId"]?.GetValue<int>() == 21)), Frames));
            // The sent sticker closed the picker; opened again, it shows its history tab, the sticker alone.
            ButtonOf(chat, "stickerButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Slot(picker, 22) == null && Slot(picker, 21) != null, Frames));
            Assert.Equal(new[] { 21 }, picker.Recents.Select(c => c.id));
        }
    }
}
