using ProgramStart;
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class DailyRewardsJobTests : SocialSession
    {
        static bool Locked(Component block) => block.GetComponentsInChildren<Transform>(true).First(t => t.name == "lockIcon").gameObject.activeSelf;

        long Coins() => Locked(s => s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 1)["Amount"].GetValue<long>());

        [Fact]
        public void C4_the_calendar_claims_today_once_and_coin_mining_pays_out()
        {
            Boot(Serve());
            PlayToMainMenu();
            Locked(s => s.Mining[Me] = new JsonObject { ["lastClaimAt"] = DateTime.UtcNow.AddHours(-2).ToString("o"), ["boostExtraRate"] = 30,
                ["boostExpiresAt"] = DateTime.UtcNow.AddMinutes(90).ToString("o") });
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.dailyRewardButton.onClick.Invoke();
            EngineHost.Step();
            var rewards = menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            var days = rewards.dailyCalenderPanel.GetComponentsInChildren<DailyCalendarDayBlockView>().OrderBy(d => d.DayNumber).ToArray();
            // The days the server's calendar lacks show locked once its state is applied.
            Assert.True(EngineHost.RunUntil(() => days[0].DayNumber == 1 && !Locked(days[0]) && Locked(days[13]), Frames));
            long before = Coins();
            ButtonOf(days[0], "claimButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Coins() == before + 100, Frames));
            Assert.True(EngineHost.RunUntil(() => Logged("Claim OK: day=1"), Frames));
            // The day's coins fly to the counter, which shows the new balance.
            Assert.True(EngineHost.RunUntil(() => menu.coinLabelText.text == "1.1K", Frames));

            GameStart.Tap(rewards.miningCoinButton.gameObject);
            var mining = rewards.miningCoinPanel.GetComponent<CoinMiningView>();
            UnityEngine.UI.Button claim = ButtonOf(mining, "claimButton");
            Assert.True(EngineHost.RunUntil(() => claim.interactable, Frames));
            // The boost's timer counts down the time left of its window.
            var boost = mining.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>(true).First(t => t.name == "boostText");
            Assert.True(boost.gameObject.activeSelf);
            Assert.StartsWith("\u202A01:2", boost.text);
            before = Coins();
            // The claimable pulse ends at the button's own size.
            EngineHost.RunUntil(() => false, 30);
            Assert.Equal(Vector3.one, claim.transform.localScale);
            claim.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Coins() >= before + 119, Frames));
        }

        // The hub's red dot shows while a reward waits (today's day, a spin); the wheel spends the spin on the slot the server
        // draws and pays it; the calendar's claim and the spin clear the dot, and the wheel's tab closes the hub.
        [Fact]
        public void C4_the_lucky_spinner_pays_the_drawn_slot_and_the_red_dot_clears()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            GameObject dot = menu.dailyRewardButton.GetComponentsInChildren<Transform>(true).First(t => t.name == "attentionIcon").gameObject;
            Assert.True(EngineHost.RunUntil(() => dot.activeSelf, Frames));
            menu.dailyRewardButton.onClick.Invoke();
            EngineHost.Step();
            var rewards = menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            var day = rewards.dailyCalenderPanel.GetComponentsInChildren<DailyCalendarDayBlockView>().OrderBy(d => d.DayNumber).First();
            Assert.True(EngineHost.RunUntil(() => day.DayNumber == 1 && !Locked(day), Frames));
            ButtonOf(day, "claimButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Logged("Claim OK: day=1"), Frames));
            Assert.True(dot.activeSelf);

            // The day's coins land before the wheel's tab opens.
            EngineHost.RunUntil(() => false, 300);
            GameStart.Tap(rewards.luckyWheelButton.gameObject);
            var wheel = rewards.luckyWheelPanel.GetComponent<LuckySpinnerPanel>();
            EngineHost.Step();
            Assert.Equal("1x", wheel.luckySpinnerValueText.text);
            JsonArray before = Locked(s => (JsonArray)s.Wallets[Me].DeepClone());
            wheel.spinButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Locked(s => Unit(s.Wallets[Me], 6)) == 0 && !SelvoroManager.Instance.uiManager.lockPanel.activeSelf
                && wheel.luckySpinnerValueText.text == "0x", Frames));
            // The slot the server drew is paid on both sides.
            var won = Locked(s => s.Catalog["spinner"]["Details"].AsArray().Single(d => Unit(s.Wallets[Me], (int)d["MainUnitId"]) == Unit(before, (int)d["MainUnitId"]) + (long)d["Value"]));
            Assert.True(EngineHost.RunUntil(() => Locked(s => Unit(s.Wallets[Me], (int)won["MainUnitId"]))
                == SelvoroManager.Instance.userData.userMainUnit.First(u => u.IdMainUnit == (int)won["MainUnitId"]).Amount, Frames));
            // Its label counts up to the amount held once the prize has landed (and not on to the prize again).
            long held = Locked(s => Unit(s.Wallets[Me], (int)won["MainUnitId"]));
            EngineHost.RunUntil(() => false, 300);
            Assert.Equal(held >= 1000 ? $"{held / 1000f:F1}K" : held.ToString(), ((int)won["MainUnitId"] == 1 ? menu.coinLabelText : menu.diamondLabelText).text);
            Assert.True(EngineHost.RunUntil(() => !dot.activeSelf, Frames));

            rewards.luckyWheelPanelCloseButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => !menu.dailyRewardPanel.activeSelf, Frames));

            // At the next launch no spinner is on any more: the wheel opens, and the spin left asks to wait and stays unspent.
            Locked(s => s.Catalog["spinner"]["Spinners"][0]["EndDateTime"] = DateTime.UtcNow.AddDays(-1).ToString("o"));
            Locked(s => s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 6)["Amount"] = 1L);
            GameStart.Unload();
            Boot(server);
            PlayToMainMenu();
            menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.dailyRewardButton.onClick.Invoke();
            EngineHost.Step();
            rewards = menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            GameStart.Tap(rewards.luckyWheelButton.gameObject);
            wheel = rewards.luckyWheelPanel.GetComponent<LuckySpinnerPanel>();
            EngineHost.Step();
            Assert.True(wheel.isActiveAndEnabled);
            Assert.Equal("1x", wheel.luckySpinnerValueText.text);
            wheel.spinButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Toasted("لطفا تا زمان تمام شدن تایمر منتظر بمون"), Frames));
            Assert.Equal(1, Locked(s => Unit(s.Wallets[Me], 6)));
            // The open wheel still shows the spins the server's wallet update brings.
            string wallet = Locked(s => { s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 6)["Amount"] = 2L; return s.Wallets[Me].ToJsonString(); });
            server.SendAsync(Me, Newtonsoft.Json.JsonConvert.SerializeObject(new { todo = 211, state = new int[0], objectDataType = new[] { "List`1" }, objectData = new[] { wallet } })).Wait();
            Assert.True(EngineHost.RunUntil(() => wheel.luckySpinnerValueText.text == "2x", Frames));
        }

        static long Unit(JsonArray wallet, int unit) => wallet.First(w => w["IdMainUnit"].GetValue<int>() == unit)["Amount"].GetValue<long>();

        // Following a channel opens its link; back in the game, the reward is claimed once and paid.
        [Fact]
        public void C4_following_a_social_channel_pays_its_reward_on_return()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.dailyRewardButton.onClick.Invoke();
            EngineHost.Step();
            var rewards = menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            GameStart.Tap(rewards.socialChannelButton.gameObject);
            SocialMediaRewardItemView row = null;
            Assert.True(EngineHost.RunUntil(() => (row = rewards.socialChannelPanel.GetComponentsInChildren<SocialMediaRewardItemView>().FirstOrDefault(v => v.ItemId == 1)) != null, Frames));
            long coins = Coins();
            ButtonOf(row, "followButton").onClick.Invoke();
            Assert.Contains("https://instagram.com/", Application.OpenedURLs);
            EngineHost.Focus(false);
            EngineHost.Step();
            EngineHost.Focus(true);
            Assert.True(EngineHost.RunUntil(() => Coins() == coins + 200, Frames));
            Assert.True(Locked(s => s.Claimed[Me].Contains(1)));
        }

        // Claimed meanwhile on another device: the server refuses, and the panel takes the already-claimed branch.
        [Fact]
        public void A_day_claimed_meanwhile_is_refused_as_already_claimed()
        {
            Boot(Serve());
            PlayToMainMenu();
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.dailyRewardButton.onClick.Invoke();
            EngineHost.Step();
            var days = menu.dailyRewardPanel.GetComponent<DailyRewardPanel>().dailyCalenderPanel.GetComponentsInChildren<DailyCalendarDayBlockView>()
                .OrderBy(d => d.DayNumber).ToArray();
            Assert.True(EngineHost.RunUntil(() => days[0].DayNumber == 1 && !Locked(days[0]) && Locked(days[13]), Frames));
            Locked(s => s.Calendar[Me] = new JsonObject { ["claimed"] = 1, ["lastClaim"] = DateTime.UtcNow.ToString("yyyy-MM-dd") });
            long before = Coins();
            ButtonOf(days[0], "claimButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Logged("[DailyCalendarPanel] جایزه امروز قبلاً دریافت شده."), Frames));
            Assert.False(Logged("[DailyCalendarPanel] Claim failed."));
            Assert.Equal(before, Coins());
            // No coins fly to the counter for the refused claim: it still shows the balance.
            string shown = menu.coinLabelText.text;
            EngineHost.RunUntil(() => false, 4 * 60);
            Assert.Equal(shown, menu.coinLabelText.text);
        }
    }
}
