using System.Linq;
using System.Text.Json.Nodes;
using PelteRex.Domain.StoreCore;
using Program.Tests.Start;
using ProgramStart;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.Economy
{
    // The start's session with the player's ways into the shop, and what the wallet holds here and on the server.
    public abstract class EconomySession : StartSession
    {
        public override void Dispose()
        {
            FakePurchaseProvider.Paid = false;
            base.Dispose();
        }

        protected static MainMenuPanel Menu => UiManager.Instance.Panels.OfType<MainMenuPanel>().First();

        // The shop's rows as drawn (the prefab itself excluded).
        protected static ItemManager[] Rows() => Object.FindObjectsByType<ItemManager>(FindObjectsSortMode.None)
            .Where(r => r.BoundShopItem != null && r.gameObject.activeInHierarchy).ToArray();

        protected static bool Showing(string text) => Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None)
            .Any(t => t.gameObject.activeInHierarchy && t.text == text);

        protected long Wallet(int unit)
        {
            lock (server.State.Gate)
                return server.State.Wallets[SelvoroManager.Instance.userData.user.Id].OfType<JsonObject>()
                    .Where(r => (int)r["IdMainUnit"] == unit).Select(r => (long)r["Amount"]).FirstOrDefault();
        }

        protected static long Local(int unit) => SelvoroManager.Instance.userData.userMainUnit.FirstOrDefault(u => u.IdMainUnit == unit)?.Amount ?? 0;

        // The daily rewards' video tab, once its cards are up and the rewarded ad has loaded.
        protected static VideoAdsPanel OpenVideoAds()
        {
            Menu.dailyRewardButton.onClick.Invoke();
            DailyRewardPanel daily = Menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            EngineHost.Step();
            GameStart.Tap(daily.videoAdsButton.gameObject);
            VideoAdsPanel ads = daily.videoAdsPanel.GetComponent<VideoAdsPanel>();
            Assert.True(EngineHost.RunUntil(() => ads.videoAdsElements[4].videoAdsElementObject.activeInHierarchy
                && AdiveryUnity.Adivery.IsLoaded("YOUR_ADIVERY_REWARDED_PLACEMENT_ID"), Frames));
            return ads;
        }

        // The shop tab, then the coin pack's buy button; paid or not as the test says.
        protected static void BuyCoins(bool paid = true, string toast = "خرید با موفقیت انجام شد !")
        {
            GameStart.Tap(Menu.shopButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => Rows().Length == 2, Frames));
            FakePurchaseProvider.Paid = paid;
            Rows().Single(r => r.BoundShopItem.ProductId == "coin_5000").buyButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Showing(toast), Frames));
        }
    }
}
