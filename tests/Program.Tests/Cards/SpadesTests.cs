using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G9: Spades from the start.
    public sealed class SpadesTests : CardsSession
    {
        [Fact]
        public void G9_spades_offline_bids_tricks_and_rounds_to_the_result_and_back_to_the_menu()
        {
            // The bots' cards and the deals are random: a game of bids of 3 can wander around zero for more rounds than the loop
            // plays (seen: 58 rounds at -7 | -53). A fixed seed deals the same game each run, to 219 | 197 in 11 rounds.
            UnityEngine.Random.InitState(2);
            PlayOffline("Spades");
            EngineHost.FixedStep = 0.1f;
            SpadesManager spades = null;
            Assert.True(EngineHost.RunUntil(() => (spades = SpadesManager._head) != null && spades.PassoreCards.Count == 52, Frames));
            // The starter's spin: its clip's events call setPlayer1..4 in turn until the arrow stops and the hands are dealt.
            SpadesStarterPlayer spin = spades.turn_panel;
            Assert.True(EngineHost.RunUntil(() => !spin.gameObject.activeSelf, Frames));
            Assert.All(spades.PlayerList, p => Assert.Equal(13, p.Cards.Count));
            SpadesPlayers me = spades.PlayerList[0];
            GameObject result = spades.table.VectoryPanel;
            Assert.False(result.activeSelf);
            // Each round: the bids, seat after seat from the starter's, on the bid panel; then the player's cards on its turns
            // (the bots play on their timers), 13 tricks, and the teams' scores, until a team has 200 and the result shows.
            int played = 0, bids = 0, rounds = 0;
            string scores = "";
            for (int step = 0; step < 1000 && EngineHost.RunUntil(() => result.activeSelf || spades.commitment.panel.activeSelf
                       || me.Glow.enabled && !me.isused && me.Cards.Any(c => c.isactive), Frames * 10) && !result.activeSelf; step++)
            {
                if (spades.table.team1txt.text + spades.table.team2txt.text != scores) { scores = spades.table.team1txt.text + spades.table.team2txt.text; rounds++; }
                if (spades.commitment.panel.activeSelf) { Press(spades.commitment.panel.transform, "Bid3"); bids++; continue; }
                SpadesCard.CardMode led = spades.table.TableMode;
                if (me.Cards.Any(c => c.mode == led)) Assert.All(me.Cards.Where(c => c.isactive), c => Assert.Equal(led, c.mode));
                int count = me.Cards.Count;
                Press(me.Cards.First(c => c.isactive));
                Assert.Equal(count - 1, me.Cards.Count);
                played++;
            }
            Assert.True(result.activeSelf);
            // The game ends at its result: no next round is dealt and bid under it.
            Assert.False(EngineHost.RunUntil(() => spades.commitment.panel.activeSelf || spades.PlayerList.Any(p => p.Cards.Count > 0), 300));
            Assert.True(spades.table.team_1_score >= 200 || spades.table.team_2_score >= 200);
            Assert.Equal(spades.table.team_1_score.ToString(), spades.table.team1txt.text);
            Assert.Equal(spades.table.team_2_score.ToString(), spades.table.team2txt.text);
            Assert.True(rounds >= 2 && bids >= 4 * rounds && played >= 5 * rounds, $"rounds {rounds}, bids {bids}, played {played}");
            // The game has no exit of its own: the in-game menu's, then its dialog's exit, leaves it for the main menu.
            LeaveByMenuExit();
        }
    }
}
