using System.Linq;
using System.Threading.Tasks;
using GameServer;
using PelteRex.Domain.StoreCore;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Economy
{
    // The purchase rules E2 rests on, from the start.
    public sealed class PurchaseRulesTests : EconomySession
    {
        static T Await<T>(Task<T> task)
        {
            Assert.True(EngineHost.RunUntil(() => task.IsCompleted, Frames));
            return task.Result;
        }

        // A pack paid in the store in an earlier run whose verify never came (the run ended after the server's init
        // and the store's payment) is finished on the next start's shop load: the server's order (init again answers
        // 1806, order exists) is verified by its order id and credited once; a later start grants it no more.
        [Fact]
        public void A_purchase_paid_but_not_verified_is_granted_once_on_the_next_start()
        {
            Boot(Serve());
            PlayToMainMenu();
            long before = Wallet(1);
            FakePurchaseProvider.Paid = true;
            PurchaseResult paid = Await(new FakePurchaseProvider().PurchaseAsync(
                StoreProduct.FromServerSku("coin_5000", StoreKind.Fake, StoreProductType.Consumable), "coin_5000", null)).Data;
            Assert.True(Await(SelvoroManager.Instance.selvoroApi.InitMainPurchaseAsync(1, ShopMarketPlatform.TryResolveId().Value, paid.OrderId)).IsSuccess);
            StandInServer s = server;
            for (int start = 0; start < 2; start++)
            {
                GameStart.Unload();
                Boot(s);
                PlayToMainMenu();
                Assert.True(EngineHost.RunUntil(() => Logged("Recovered pending consumables"), Frames));
                EngineHost.RunUntil(() => false, 30);
                Assert.Equal(before + 5000, Wallet(1));
                lock (server.State.Gate)
                    Assert.Equal(paid.OrderId, (string)server.State.Transactions.Single(t => (int?)t["state"] == 2)["orderId"]);
            }
        }

        // A pack the server no longer sells: its purchase init fails, so the store is never asked to charge (though it
        // would be paid) and nothing is granted or left owned.
        [Fact]
        public void A_pack_whose_purchase_init_fails_is_never_charged_nor_granted()
        {
            Boot(Serve());
            PlayToMainMenu();
            long before = Wallet(1);
            lock (server.State.Gate) server.State.Catalog["market"]["mainItems"].AsArray().RemoveAt(0);
            BuyCoins(true, "مشکل در خرید سکه !");
            Assert.Equal((before, before), (Wallet(1), Local(1)));
            Assert.False(PlayerPrefs.HasKey("Selvoro.Store.FakeOwned.coin_5000"));
            lock (server.State.Gate) Assert.Empty(server.State.Transactions);
        }
    }
}
