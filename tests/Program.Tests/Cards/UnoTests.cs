using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G7-G8: Uno from the start.
    public sealed class UnoTests : CardsSession
    {
        [Fact]
        public void G7_uno_offline_against_bots_to_the_ranking()
        {
            PlayOffline("Uno");
            uno_manager uno = null;
            Assert.True(EngineHost.RunUntil(() => (uno = uno_manager.head) != null, Frames));
            uno_player me = uno.players[0];
            int played = 0, drawn = 0;
            bool Ended() => Logged("Uno:Game:Offline:End");
            for (int step = 0; step < 200 && EngineHost.RunUntil(() => Ended() || uno.table.ChangeColorPanel.gameObject.activeInHierarchy
                       || uno.turn == me.index && uno.TurnedPlayer == me && me.cards.Count > 0, Frames) && !Ended(); step++)
            {
                if (uno.table.ChangeColorPanel.gameObject.activeInHierarchy) { uno.table.ChangeTableColor("R"); EngineHost.Step(); continue; }
                int count = me.cards.Count;
                uno_card card = me.cards.FirstOrDefault(c => c.active);
                if (card == null) { uno.table.PlayerTakeCard(uno.turn); drawn++; }
                else
                {
                    var drag = card.GetComponent<uno_card_draggable>();
                    drag.OnPointerDown(null);
                    EngineHost.Step();
                    drag.OnPointerUp(null);
                    played++;
                }
                Assert.True(EngineHost.RunUntil(() => uno.TurnedPlayer != me || me.cards.Count != count || Ended(), 400));
            }
            Assert.True(Ended());
            Assert.True(played > 0, $"played {played}, drew {drawn}");
        }
    }
}
