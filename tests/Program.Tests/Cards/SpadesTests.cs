using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G9: Spades from the start.
    public sealed class SpadesTests : CardsSession
    {
        [Fact]
        public void G9_spades_offline_bids_tricks_and_a_round_scored()
        {
            PlayOffline("Spades");
            EngineHost.FixedStep = 0.1f;
            SpadesManager spades = null;
            Assert.True(EngineHost.RunUntil(() => (spades = SpadesManager._head) != null && spades.PassoreCards.Count == 52, Frames));
            // The starter's spin: its clip's events call setPlayer1..4 in turn until the arrow stops and the hands are dealt.
            SpadesStarterPlayer spin = spades.turn_panel;
            Assert.True(EngineHost.RunUntil(() => !spin.gameObject.activeSelf, Frames));
            Assert.All(spades.PlayerList, p => Assert.Equal(13, p.Cards.Count));
            // The bids, seat after seat from the starter's, on the bid panel.
            for (int bid = 0; bid < 4 && spades.commitment.panel.activeSelf; bid++) Press(spades.commitment.panel.transform, "Bid3");
            Assert.False(spades.commitment.panel.activeSelf);
            Assert.All(spades.PlayerList, p => Assert.Equal(3, p.TargetDast));
            SpadesPlayers me = spades.PlayerList[0];
            int played = 0;
            // Tricks are counted as they lie complete on the table; the round is scored once, after the 13th.
            int tricksSeen = 0, scoredAfter = -1;
            bool full = false;
            bool RoundOver()
            {
                if (spades.table.Cards.Count == 4 && !full) tricksSeen++;
                full = spades.table.Cards.Count == 4;
                if (scoredAfter < 0 && spades.table.team1txt.text != "") scoredAfter = tricksSeen;
                return scoredAfter >= 0;
            }
            for (int step = 0; step < 20 && EngineHost.RunUntil(() => RoundOver() || me.Glow.enabled && !me.isused && me.Cards.Any(c => c.isactive), Frames)
                   && !RoundOver(); step++)
            {
                SpadesCard.CardMode led = spades.table.TableMode;
                if (me.Cards.Any(c => c.mode == led)) Assert.All(me.Cards.Where(c => c.isactive), c => Assert.Equal(led, c.mode));
                Press(me.Cards.First(c => c.isactive));
                played++;
            }
            Assert.True(RoundOver());
            Assert.Equal(13, scoredAfter);
            Assert.Equal(52, spades.UselessCard.Count);
            Assert.True(played >= 10, "played " + played);
        }
    }
}
