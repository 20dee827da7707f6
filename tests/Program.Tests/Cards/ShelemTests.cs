using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G6: Shelem from the start, against the local engine.
    public sealed class ShelemTests : CardsSession
    {
        [Fact]
        public void G6_shelem_deals_from_the_engine_and_opens_the_bidding()
        {
            PlayOffline("Shelem");
            ShelemUIManager shelem = null;
            Assert.True(EngineHost.RunUntil(() => (shelem = ShelemUIManager.Instance) != null
                && shelem.gameState == ShelemLogic.State.Bidding && shelem.players[0].cards.Count == 12, Frames));
            // The owner's hand is the engine's hand for the owner's chair, card by card.
            Assert.Equal(shelem.network.playersCards[shelem.players[0].id].OrderBy(i => i), shelem.players[0].cards.Select(c => c.id).OrderBy(i => i));
            Assert.Equal(Enumerable.Range(0, 54).Select(i => (byte)i), shelem.cards.Select(c => c.id));
        }
    }
}
