using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Social
{
    // C6: the lottery banner in the main menu, its detail, leaderboard, history and quick match, from the start.
    public sealed class LotteryJobTests : SocialSession
    {
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        [Fact]
        public void C6_the_banner_opens_the_event_with_its_progress_timer_leaderboard_history_and_quick_match()
        {
            Serve();
            var peer = new Peer(server, "peer");
            // The seed's weekly lottery runs on backgammon for two more days, its bots holding 6 tickets; last week's has ended,
            // its prize won by the peer.
            Locked(s =>
            {
                var ended = (JsonObject)s.Catalog["lotteries"][0].DeepClone();
                ended["id"] = 3;
                ended["endDateTime"] = DateTime.Now.AddDays(-2).ToString("s");
                ended["startDateTime"] = DateTime.Now.AddDays(-9).ToString("s");
                ended["prizes"] = new JsonArray(new JsonObject { ["prize"] = new JsonObject { ["id"] = 1, ["name"] = "Phone" }, ["ticketRequired"] = 1 });
                s.Catalog["lotteries"].AsArray().Add(ended);
                s.Tickets[peer.Id] = new JsonArray(new[] { 1, 1, 1, 3 }.Select(id => (JsonNode)new JsonObject { ["lotteryId"] = id, ["userId"] = peer.Id }).ToArray());
                return 0;
            });
            Boot(server);
            PlayToMainMenu();

            LotteryListDisplay banner = UnityEngine.Object.FindFirstObjectByType<LotteryListDisplay>();
            Assert.True(banner.isActiveAndEnabled);
            Field<Button>(banner, "detailButton").onClick.Invoke();
            LotteryEventController lottery = UnityEngine.Object.FindFirstObjectByType<LotteryEventController>();
            Assert.True(lottery != null && lottery.CurrentLotteryId == 1);
            Assert.Equal("Backgammon's weekly lottery", Field<RTLTMPro.RTLTextMeshPro>(lottery, "descriptionText").text);
            Assert.StartsWith("2 روز", Field<RTLTMPro.RTLTextMeshPro>(lottery, "timerText").text);
            Assert.True(EngineHost.RunUntil(() => Field<RTLTMPro.RTLTextMeshPro>(lottery, "totalTicketsText").text == "9", Frames));
            Assert.Equal("0", Field<RTLTMPro.RTLTextMeshPro>(lottery, "userTicketsText").text);

            // The leaderboard tab ranks the peer first; the history tab shows last week's winner.
            var tabs = lottery.GetComponent<LotteryPanelTabs>();
            Field<LotteryPanelTabs.Tab>(tabs, "leaderboardTab").button.onClick.Invoke();
            var board = lottery.GetComponentInChildren<LotteryLeaderboardController>();
            Assert.True(EngineHost.RunUntil(() => board.GetComponentsInChildren<LotteryLeaderboardItemView>()
                .Any(v => Field<RTLTMPro.RTLTextMeshPro>(v, "usernameText").text.Contains("user" + peer.Id)), Frames));
            Field<LotteryPanelTabs.Tab>(tabs, "historyTab").button.onClick.Invoke();
            var history = lottery.GetComponentInChildren<LotteryHistoryManager>();
            Assert.True(EngineHost.RunUntil(() => history.Lotteries.Count == 1, Frames));
            Assert.Equal(peer.Id, history.Lotteries[0].winners.Single().user.id);

            // Its quick match: the player sits in a backgammon quick-match room and waits.
            Field<LotteryPanelTabs.Tab>(tabs, "lotteryTab").button.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => NetworkConnectionCheck.Instance.IsOnline, Frames));
            Field<GameObject>(lottery, "singleGameConnectKey").GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelQuickMatch130)
                && Locked(s => s.Rooms.Values.Any(r => r.GameId == 7 && r.Seated.Contains(Me))), Frames));
            Assert.False(lottery.gameObject.activeSelf);
        }

        // The detail closed by the back key while its intro plays, then opened again: its parts come back to their places.
        [Fact]
        public void C6_the_event_closed_during_its_intro_and_opened_again_lays_out_as_before()
        {
            Boot(Serve());
            PlayToMainMenu();
            LotteryListDisplay banner = UnityEngine.Object.FindFirstObjectByType<LotteryListDisplay>();
            Field<Button>(banner, "detailButton").onClick.Invoke();
            LotteryEventController lottery = UnityEngine.Object.FindFirstObjectByType<LotteryEventController>();
            RectTransform header = Field<RectTransform>(lottery, "headerSection"), joystick = Field<RectTransform>(lottery, "leftJoystick");
            // The back key closes its open overlays first (help, history), then the detail.
            for (int i = 0; i < 3 && lottery.gameObject.activeSelf; i++)
            {
                Input.PressKey(KeyCode.Escape);
                EngineHost.Step();
            }
            Assert.False(lottery.gameObject.activeSelf);
            Field<Button>(banner, "detailButton").onClick.Invoke();
            EngineHost.FixedStep = 0.1f;
            try { EngineHost.RunUntil(() => false, 30); }
            finally { EngineHost.FixedStep = 0f; }
            Assert.Equal(Vector2.zero, header.anchoredPosition);
            Assert.Equal(Vector2.zero, joystick.anchoredPosition);
        }
    }
}
