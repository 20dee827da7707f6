using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G10: Bedel from the start.
    public sealed class BedelTests : CardsSession
    {
        [Fact]
        public void G10_bedel_offline_a_round_with_the_pass_and_follow_suit()
        {
            PlayOffline("Bedel");
            BeDelManager bedel = null;
            Assert.True(EngineHost.RunUntil(() => (bedel = BeDelManager._head) != null && bedel.PlayerList[0].Cards.Count == 13, Frames));
            BedelPlayer me = bedel.PlayerList[0];
            // The pass: three cards to the neighbour.
            foreach (BedelCard card in me.Cards.Take(3).ToList()) Press(card);
            bool RoundOver() => bedel.server.Players.Sum(p => p.Score) >= 26;
            int played = 0;
            for (int step = 0; step < 20 && EngineHost.RunUntil(() => RoundOver()
                       || me.Isgived && bedel.server.Turn == 0 && me.Cards.Any(c => c.isactive) && bedel.table.Cards.Count < 4, Frames) && !RoundOver(); step++)
            {
                BedelCard led = bedel.table.Cards.FirstOrDefault();
                if (led != null && me.Cards.Any(c => c.mode == led.mode)) Assert.All(me.Cards.Where(c => c.isactive), c => Assert.Equal(led.mode, c.mode));
                int count = me.Cards.Count;
                Press(me.Cards.First(c => c.isactive));
                Assert.Equal(count - 1, me.Cards.Count);
                played++;
            }
            Assert.True(RoundOver());
            Assert.Equal(26, bedel.server.Players.Sum(p => p.Score));
            Assert.True(played >= 10, "played " + played);
        }
    }
}
