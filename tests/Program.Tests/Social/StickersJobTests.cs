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

        [Fact]
        public void C2_the_picker_loads_the_catalog_buys_a_pack_and_sends_a_sticker_to_the_chat()
        {
            Boot(Serve());
            var peer = new Peer(server, "peer");
            PlayToMainMenu();
            long id = peer.Call("POST", "/api/v2/conversations/instant", new JsonObject { ["userId"] = Me })["Id"].GetValue<long>();
            ChatPageController chat = Open(OpenChats(id), id);

            StickerController picker = Object.FindFirstObjectByType<StickerController>();
            picker.OpenPanel();
            Assert.True(EngineHost.RunUntil(() => picker.HasLoaded, Frames));
            Assert.Equal(new[] { "Hello", "Party" }, picker.Packs.Select(p => p.name));
            Assert.Equal(new[] { "Love", "Happy" }, picker.Categories.Select(c => c.name));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "StickerCache", "catalog-normal.json")));

            // Buys the priced pack: 50 coins go, and its stickers turn usable.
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
            _ = picker.LoadRecentsAsync();
            Assert.True(EngineHost.RunUntil(() => picker.Recents.Select(c => c.id).SequenceEqual(new[] { 21 }), Frames));
        }
    }
}
