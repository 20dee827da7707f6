using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G4-G5: Hokm from the start.
    public sealed class HokmTests : CardsSession
    {
        [Fact]
        public void G4_hokm_offline_against_three_bots_to_the_victory_panel()
        {
            PlayOffline("Hokm");
            HokmeManager hokm = null;
            Assert.True(EngineHost.RunUntil(() => (hokm = HokmeManager._head) != null, Frames));
            bool picked = false;
            int played = 0;
            for (int step = 0; step < 40 && EngineHost.RunUntil(() => hokm.win_panel.gameObject.activeSelf || hokm.ChoiceHokmeOpition.activeInHierarchy
                       || hokm.server.UserTurn == 0 && hokm.PlayerList[0].Cards.Any(c => c.isactive) && !hokm.PlayerList[0].isused && hokm.table.Cards.Count < 4, Frames)
                   && !hokm.win_panel.gameObject.activeSelf; step++)
            {
                if (hokm.ChoiceHokmeOpition.activeInHierarchy) { Assert.False(picked); hokm.NormalHokm(0); picked = true; continue; }
                // Follow suit: with the led suit in hand, only that suit may be played.
                PassoreCard led = hokm.table.Cards.FirstOrDefault();
                var hand = hokm.PlayerList[0].Cards;
                if (led != null && hand.Any(c => c.mode == led.mode)) Assert.All(hand, c => Assert.Equal(c.mode == led.mode, c.isactive));
                PassoreCard card = hand.First(c => c.isactive);
                var drag = card.GetComponent<HokmeCard_Draggable>();
                drag.OnPointerDown(null);
                // Held, then let go over the table (the hand's cancel place lies at the screen's bottom).
                EngineHost.RunUntil(() => drag.isDragging, 20);
                drag.OnPointerUp(null);
                Assert.True(EngineHost.RunUntil(() => !hand.Contains(card), 200));
                played++;
            }
            Assert.True(hokm.win_panel.gameObject.activeSelf);
            Assert.True(played >= 7, "played " + played);
            // The trick history (the menu's history button) fills one row per trick of the last round.
            hokm.menu.HistoryPanelActivity(true);
            Assert.Equal(hokm.server.Histories.Count, hokm.menu.historymatches.Count(m => m.IsActive));
            Assert.True(hokm.server.Histories.Count > 0);
        }
    }
}
