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
            Locked(s => s.Mining[Me] = new JsonObject { ["lastClaimAt"] = DateTime.UtcNow.AddHours(-2).ToString("o") });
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

            rewards.miningCoinButton.isOn = true;
            var mining = rewards.miningCoinPanel.GetComponent<CoinMiningView>();
            UnityEngine.UI.Button claim = ButtonOf(mining, "claimButton");
            Assert.True(EngineHost.RunUntil(() => claim.interactable, Frames));
            before = Coins();
            // The claimable pulse ends at the button's own size.
            EngineHost.RunUntil(() => false, 30);
            Assert.Equal(Vector3.one, claim.transform.localScale);
            claim.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Coins() >= before + 119, Frames));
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
        }
    }
}
