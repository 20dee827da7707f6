using ProgramStart;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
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
            GameStart.Tap(Menu.shopButton.gameObject);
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
        // tier is claimed on the server: its coins credited, the card claimed and the next one playable. A banner popup shows.
        [Fact]
        public void E3_a_rewarded_ad_claims_the_next_reward_tier()
        {
            Boot(Serve());
            PlayToMainMenu();
            // The inbox's row made a banner (category 10) before the main menu's delayed fetch: it is queued and shown.
            lock (server.State.Gate) server.State.Inbox[SelvoroManager.Instance.userData.user.Id][0]["category"] = 10;
            long before = Wallet(1);
            VideoAdsPanel ads = OpenVideoAds();
            Assert.True(ads.videoAdsElements[0].watchVideoAdsButton.interactable);
            Assert.False(ads.videoAdsElements[1].watchVideoAdsButton.interactable);
            ads.videoAdsElements[0].watchVideoAdsButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Wallet(7) == 1 && Local(7) == 1, Frames));
            Assert.Equal(before + 50, Wallet(1));
            Assert.True(ads.videoAdsElements[0].claimedText.gameObject.activeSelf);
            Assert.True(ads.videoAdsElements[1].watchVideoAdsButton.interactable);
            Assert.True(EngineHost.RunUntil(() => Object.FindObjectsByType<BannerPopup>(FindObjectsSortMode.None).Any(b => b.gameObject.activeInHierarchy
                && b.transform.Find("titleText").GetComponent<TMPro.TMP_Text>().text == "Welcome"), Frames));
        }

        // E4: a granted pack's coins fly to the wallet counter, which counts up from the old balance to the new one.
        [Fact]
        public void E4_coins_fly_to_the_wallet_counter_and_it_counts_up()
        {
            Boot(Serve());
            PlayToMainMenu();
            Text counter = Menu.coinLabelText;
            var shown = new System.Collections.Generic.List<string>();
            BuyCoins();
            Assert.True(EngineHost.RunUntil(() => { if (shown.LastOrDefault() != counter.text) shown.Add(counter.text); return counter.text == "6.0K"; }, Frames));
            Assert.Equal("1.0K", shown.First(t => t != ""));
            Assert.True(shown.Count > 3, string.Join(" ", shown));
        }

        // E5: a game's room list, quick match: the chooser shows each chest the game offers with its entry price and
        // reward ranges; the player picks one. A chest the wallet can pay for is taken (the quick match starts with it),
        // one it can't pay for leaves the chooser open.
        [Theory]
        [InlineData(100, true)]
        [InlineData(5000, false)]
        public void E5_a_chest_is_shown_with_its_ranges_and_picked_when_affordable(int price, bool taken)
        {
            Serve().State.Catalog["chest"]["Chests"][0]["Price"] = price;
            Boot(server);
            PlayToMainMenu();
            // The games tab's tile opens the room list, whose quick match offers the chests (the info card's takes the first).
            RoomPanel rooms = OpenRooms("Backgammon");
            GameStart.Tap(rooms.quickmatchButton.gameObject);
            ChestItem chest = rooms.chestChoicePanel.chestItems.Single();
            Assert.Equal(("Wooden", price.ToString()), (chest.chestNameText.text, chest.winCoinEnterText.text));
            Assert.Equal($"{price * 2} - {price * 8 / 5}", chest.winCoinLabelText.text); // 180% of the price, tiers -20 and +20, largest first
            GameStart.Tap(chest.chestItemButton.gameObject);
            Assert.Equal(!taken, rooms.chestChoicePanel.gameObject.activeSelf);
            Assert.Equal(taken, EngineHost.RunUntil(() => Shows(PanelType.PanelQuickMatch130), taken ? Frames : 30));
            if (!taken) return;
            // The quick-match lobby's chest button shows the room's chest over the lobby.
            PanelQuickMatch lobby = UiManager.Instance.Panels.OfType<PanelQuickMatch>().First();
            Assert.True(EngineHost.RunUntil(() => lobby.chestImage.enabled, Frames));
            GameStart.Tap(lobby.chestButton.gameObject);
            Assert.True(lobby.chestShowPanel.chestItems.Single().winCoinLabelText.gameObject.activeInHierarchy);
            Assert.Equal("200 - 160", lobby.chestShowPanel.chestItems.Single().winCoinLabelText.text);
        }

        // E5: the room config's chest item, a room created from the room list: its button shows the chooser over the config,
        // which the pick of a chest the wallet pays for closes.
        [Fact]
        public void E5_the_room_configs_chest_item_shows_the_chooser_and_takes_the_pick()
        {
            Boot(Serve());
            PlayToMainMenu();
            GameStart.Tap(OpenRooms("Backgammon").creteRoomButton.gameObject);
            RoomConfigPanel config = UiManager.Instance.Panels.OfType<RoomConfigPanel>().First(p => p.gameObject.activeSelf);
            EngineHost.Step();
            GameStart.Tap(config.enterChestItemButton.gameObject);
            ChestItem chest = config.chestChoicePanel.chestItems.Single();
            Assert.True(chest.chestItemButton.gameObject.activeInHierarchy);
            GameStart.Tap(chest.chestItemButton.gameObject);
            Assert.False(config.chestChoicePanel.gameObject.activeInHierarchy);
        }

        // E6: the game's analytics events go to GameAnalytics and, in the batcher's next batch, to the analytics
        // address the settings name (here the stand-in), with the account and the device; a game's scene sends timed play events.
        [Fact]
        public void E6_analytics_events_reach_GameAnalytics_and_the_analytics_address_in_a_batch()
        {
            Boot(Serve());
            PlayToMainMenu();
            Assert.True(Logged("[GameAnalytics] design MainMenu:Start"));
            EngineHost.FixedStep = 0.1f; // the batcher's 10 s interval in game time
            try
            {
                System.Func<JsonObject> batch = () => { lock (server.State.Gate) return server.State.Events.LastOrDefault(); };
                Assert.True(EngineHost.RunUntil(() => batch()?["Events"]?.AsArray().Any(e => (string)e["EventString"] == "MainMenu:Start") == true, Frames));
                Assert.Equal(SelvoroManager.Instance.userData.user.Id, (int)batch()["AccountId"]);
                Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)batch()["DeviceGuid"]);
            }
            finally { EngineHost.FixedStep = 0; }
            // Timed play events: an offline match from the grid's tile, its info card and the room config loads the game's
            // scene, whose sender logs an event each interval (its inspector value, 60 s: shortened here, the sender restarted).
            OpenGameCard("Backgammon").offlineButton.onClick.Invoke();
            EngineHost.Step();
            UiManager.Instance.Panels.OfType<RoomConfigPanel>().First(p => p.gameObject.activeSelf).confirmButton.onClick.Invoke();
            GamePlayTimedAnalytics timed = null;
            Assert.True(EngineHost.RunUntil(() => timed = Object.FindFirstObjectByType<GamePlayTimedAnalytics>(), Frames));
            typeof(GamePlayTimedAnalytics).GetField("intervalSeconds", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(timed, 0.2f);
            timed.gameObject.SetActive(false);
            timed.gameObject.SetActive(true);
            Assert.True(EngineHost.RunUntil(() => Logged("[GameAnalytics] design Backgammon:Game:Offline:Time2"), Frames));
        }
    }
}
