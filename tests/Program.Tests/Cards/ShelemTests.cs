using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G6: Shelem from the start, against the local engine.
    public sealed class ShelemTests : CardsSession
    {
        // The engine's seats act only when their turn's timer ends, in real time (ShelemLogicInterface.StartTimer:
        // Task.Delay of 30 s a bid, 13 s a card), which game time's fixed steps do not shorten: waits are bounded in seconds.
        static bool Within(int seconds, Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            EngineHost.RunUntil(() => condition() || clock.Elapsed.TotalSeconds > seconds, int.MaxValue);
            return condition();
        }

        [Fact]
        public void G6_shelem_from_the_start_the_bid_won_the_extra_cards_the_trump_declared_and_a_trick_taken()
        {
            PlayOffline("Shelem");
            ShelemUIManager shelem = null;
            Assert.True(EngineHost.RunUntil(() => (shelem = ShelemUIManager.Instance) != null
                && shelem.gameState == ShelemLogic.State.Bidding && shelem.players[0].cards.Count == 12, Frames));
            ShelemUIPlayer me = shelem.players[0];
            // The owner's hand is the engine's hand for the owner's chair, card by card.
            Assert.Equal(shelem.network.playersCards[me.id].OrderBy(i => i), me.cards.Select(c => c.id).OrderBy(i => i));
            Assert.Equal(Enumerable.Range(0, 54).Select(i => (byte)i), shelem.cards.Select(c => c.id));
            // The seats before the owner pass when their timers end (the last left in is king). On the owner's turn the bid
            // panel opens offering the bid above the top one: the player drags the scroller to its end (200) and raises.
            Assert.True(Within(100, () => shelem.turn == me.id && me.isTurn && shelem.bidPanel.selectedBid > shelem.bidPanel.bid
                || shelem.gameState == ShelemLogic.State.RemoveExtraCards));
            if (shelem.gameState == ShelemLogic.State.Bidding)
            {
                ShelemUIBidScroller scroller = shelem.bidPanel.shelemUIBidScroller;
                var view = scroller.GetComponentInChildren<UnityEngine.UI.ScrollRect>();
                scroller.OnBeginDrag(null);
                view.normalizedPosition = new Vector2(0.99f, view.normalizedPosition.y);
                scroller.OnEndDrag(null);
                Assert.True(EngineHost.RunUntil(() => shelem.bidPanel.raiseButton.interactable && shelem.bidPanel.selectedBid == 200, 100));
                shelem.bidPanel.raiseButton.onClick.Invoke();
            }
            // The owner is king: the six extra cards come to the king's panel.
            ShelemUIRemoveExtraCards extras = shelem.removeExtraCards;
            Assert.True(EngineHost.RunUntil(() => shelem.gameState == ShelemLogic.State.RemoveExtraCards && me.isKing && extras.cards.Count == 6
                && extras.cards.All(c => c.IsActive) && !shelem.isCardMoving, Frames));
            Assert.Contains(shelem.bidPanel.bid, new[] { 105, 200 });
            Assert.Equal(shelem.network.extraCards.OrderBy(i => i), extras.cards.Select(c => c.id).OrderBy(i => i));
            // The king takes an extra card into the hand and puts a card of the hand back, then presses Done.
            ShelemUICard taken = extras.cards[0];
            taken.button.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => me.cards.Contains(taken) && extras.cards.Count == 5 && !shelem.isCardMoving, Frames));
            Assert.False(extras.doneButton.interactable);
            ShelemUICard back = me.cards.First(c => c != taken && c.IsActive);
            back.button.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => extras.cards.Count == 6 && extras.doneButton.interactable && !shelem.isCardMoving, Frames));
            var put = extras.cards.Select(c => c.id).ToList();
            extras.doneButton.onClick.Invoke();
            // The engine takes the six put back as the king's trick; the first card is the king's.
            Assert.True(EngineHost.RunUntil(() => shelem.gameState == ShelemLogic.State.DeclaringHokm && me.isTurn && me.cards.Any(c => c.IsActive)
                && !shelem.isCardMoving, Frames));
            Assert.Equal(put.OrderBy(i => i), shelem.network.extraCards.OrderBy(i => i));
            Assert.Contains(back.id, put);
            Assert.Equal(12, me.cards.Count);
            Assert.Contains(taken, me.cards);
            // The first card declares its suit trump.
            ShelemUICard first = me.cards.First(c => c.IsActive && c.type != ShelemCard.CardType.Joker);
            first.button.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => shelem.gameState == ShelemLogic.State.PlayingCard && shelem.table.hokme == first.type, Frames));
            Assert.Same(shelem.setHokme.hokmesSprites[(int)first.type], shelem.setHokme.icon.sprite);
            // The other three seats play when their timers end; the trick goes to its winner, who leads the next.
            int before = shelem.network.team0RoundScore + shelem.network.team1RoundScore;
            Assert.True(Within(60, () => shelem.table.currentMatch.winnerPlayerId != null && shelem.table.tableCards.Count == 0 && !shelem.isCardMoving));
            ShelemMatch trick = shelem.table.currentMatch;
            Assert.Equal(4, trick.cardsPlayed.Count);
            Assert.Equal(first.id, trick.cardsPlayed[0]);
            Assert.Equal(trick.winnerPlayerId, (byte)shelem.turn);
            Assert.Equal(before + trick.score, shelem.network.team0RoundScore + shelem.network.team1RoundScore);
            Assert.All(trick.cardsPlayed, id => Assert.Equal(ShelemCard.Position.InUsedCards, shelem.cards[id].position));
        }
    }
}
