using System.Linq;
using UnityEngine;
using UnityEngine.UI;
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

        // E3: the daily rewards' video tab, the first tier's card; the ad (the SDK's stand-in) plays to its reward and the
        // tier is claimed on the server: its coins credited, the card claimed and the next one playable.
        [Fact]
        public void E3_a_rewarded_ad_claims_the_next_reward_tier()
        {
            Boot(Serve());
            PlayToMainMenu();
            long before = Wallet(1);
            Menu.dailyRewardButton.onClick.Invoke();
            DailyRewardPanel daily = Menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            EngineHost.Step();
            daily.videoAdsButton.isOn = true;
            VideoAdsPanel ads = daily.videoAdsPanel.GetComponent<VideoAdsPanel>();
            Assert.True(EngineHost.RunUntil(() => ads.videoAdsElements[4].videoAdsElementObject.activeInHierarchy
                && AdiveryUnity.Adivery.IsLoaded("YOUR_ADIVERY_REWARDED_PLACEMENT_ID"), Frames));
            Assert.True(ads.videoAdsElements[0].watchVideoAdsButton.interactable);
            Assert.False(ads.videoAdsElements[1].watchVideoAdsButton.interactable);
            ads.videoAdsElements[0].watchVideoAdsButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Wallet(7) == 1 && Local(7) == 1, Frames));
            Assert.Equal(before + 50, Wallet(1));
            Assert.True(ads.videoAdsElements[0].claimedText.gameObject.activeSelf);
            Assert.True(ads.videoAdsElements[1].watchVideoAdsButton.interactable);
        }

        // E4: a granted pack's coins fly to the wallet counter, which counts up from the old balance to the new one.
        [Fact]
        public void E4_coins_fly_to_the_wallet_counter_and_it_counts_up()
        {
            Boot(Serve());
            PlayToMainMenu();
            Text counter = Menu.coinLabelText.GetComponent<CurrencyTargetUI>().transform.Find("currencyText").GetComponent<Text>();
            var shown = new System.Collections.Generic.List<string>();
            BuyCoins();
            Assert.True(EngineHost.RunUntil(() => { if (shown.LastOrDefault() != counter.text) shown.Add(counter.text); return counter.text == "6.0K"; }, Frames));
            Assert.Equal("1.0K", shown.First(t => t != ""));
            Assert.True(shown.Count > 3, string.Join(" ", shown));
        }
    }
}
