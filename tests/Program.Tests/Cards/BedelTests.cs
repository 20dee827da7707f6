using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G10: Bedel from the start.
    public sealed class BedelTests : CardsSession
    {
        [Fact]
        public void G10_bedel_offline_rounds_with_the_pass_and_follow_suit_to_the_result_and_back_to_the_menu()
        {
            PlayOffline("Bedel");
            BeDelManager bedel = null;
            Assert.True(EngineHost.RunUntil(() => (bedel = BeDelManager._head) != null && bedel.PlayerList[0].Cards.Count == 13, Frames));
            BedelPlayer me = bedel.PlayerList[0];
            GameObject result = bedel.table.VectoryPanel;
            Assert.False(result.activeSelf);
            // Each round: the pass (three cards to the neighbour, three rounds in four), then the player's cards on its turns,
            // following suit, until a player has 100 points and the result shows.
            int played = 0, passes = 0;
            for (int step = 0; step < 1000 && EngineHost.RunUntil(() => result.activeSelf || !me.Isgived && me.Cards.Count == 13
                       || me.Isgived && bedel.server.Turn == 0 && me.Cards.Any(c => c.isactive) && bedel.table.Cards.Count < 4, Frames) && !result.activeSelf; step++)
            {
                if (!me.Isgived) { foreach (BedelCard card in me.Cards.Take(3).ToList()) Press(card); passes++; continue; }
                BedelCard led = bedel.table.Cards.FirstOrDefault();
                if (led != null && me.Cards.Any(c => c.mode == led.mode)) Assert.All(me.Cards.Where(c => c.isactive), c => Assert.Equal(led.mode, c.mode));
                int count = me.Cards.Count;
                Press(me.Cards.First(c => c.isactive));
                Assert.Equal(count - 1, me.Cards.Count);
                played++;
            }
            Assert.True(result.activeSelf);
            Assert.Contains(bedel.server.Players, p => p.Score >= 100);
            // The result panel shows each player's score.
            Assert.Equal(bedel.server.Players.Select(p => p.Score.ToString()), result.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));
            Assert.True(passes >= 1 && played >= 13, $"passes {passes}, played {played}");
            // The game has no exit of its own: the in-game menu's, then its dialog's exit, leaves it for the main menu.
            LeaveByMenuExit();
        }
    }
}
