using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Economy
{
    // E1-E6: from the start, acting as the player does, against the game server's stand-in.
    public sealed class EconomyJobTests : EconomySession
    {
        // E1: the shop tab shows the server's catalog, one row per pack, with its price.
        [Fact]
        public void E1_the_shop_tab_draws_the_server_catalog()
        {
            Boot(Serve());
            PlayToMainMenu();
            Menu.shopButton.isOn = true;
            Assert.True(EngineHost.RunUntil(() => Rows().Length == 2, Frames));
            ItemManager coins = Rows().Single(r => r.BoundShopItem.ProductId == "coin_5000");
            Assert.Equal("Coins 5000", coins.itemAmount.text);
            Assert.Contains("تومان", coins.itemPrice.text);
            Assert.Equal(new[] { "coin_5000", "gem_100" }, Rows().Select(r => r.BoundShopItem.ProductId).OrderBy(p => p));
        }

        // E2: a pack is bought from its row. Paid, the server verifies and credits it and the wallet is refreshed;
        // unpaid (the store answers so unless the test pays), nothing is granted, here or on the server.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void E2_a_coin_pack_bought_from_its_row_is_granted_only_when_paid(bool paid)
        {
            Boot(Serve());
            PlayToMainMenu();
            long before = Wallet(1);
            BuyCoins(paid, paid ? "خرید با موفقیت انجام شد !" : "خرید لغو شد.");
            Assert.Equal(before + (paid ? 5000 : 0), Wallet(1));
            Assert.Equal(Wallet(1), Local(1));
            lock (server.State.Gate)
                Assert.Equal(paid ? 1 : 0, server.State.Transactions.Count(t => (int?)t["state"] == 2));
        }
    }
}
