using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Program.Tests.Cards
{
    // The rules the card games rest on, in their logic classes: the legal card, the trick's winner, a round's score.
    public sealed class CardRulesTests
    {
        // Gives each seat the listed deck indexes as its whole hand.
        static HokmeLogic Hokm(params int[][] hands)
        {
            var hokm = new HokmeLogic(7);
            for (int seat = 0; seat < 4; seat++)
            {
                hokm.Users[seat].Cards.Clear();
                foreach (int i in hands[seat]) { hokm.Cards[i].MyPlayer = seat; hokm.Users[seat].Cards.Add(hokm.Cards[i]); }
            }
            return hokm;
        }

        [Fact]
        public void Hokm_the_led_suit_must_be_followed_and_a_trump_takes_the_trick()
        {
            // Deck: Del 0-12, Ghishniz 13-25, Khesht 26-38, Pik 39-51 (value = position in suit + 1). Trump: Pik.
            HokmeLogic hokm = Hokm(new[] { 4, 30 }, new[] { 12, 39 }, new[] { 40, 27 }, new[] { 25, 41 });
            hokm.UserTurn = 0;
            hokm.PickNormalHokme((int)HokmeLogic.CardMode.Pik);
            Assert.Equal(-1, hokm.table.PutCardOnTable(4));                    // seat 0 leads Del 5
            Assert.False(hokm.Cards[39].IsActive);                               // seat 1 holds Del: its trump may not be played
            Assert.Equal(403, hokm.table.PutCardOnTable(39));
            Assert.Equal(-1, hokm.table.PutCardOnTable(12));                   // Del ace
            Assert.True(hokm.Cards[40].IsActive && hokm.Cards[27].IsActive);     // seat 2 has no Del: any card
            Assert.Equal(-1, hokm.table.PutCardOnTable(40));                   // Pik 3 cuts
            Assert.Equal(2, hokm.table.PutCardOnTable(25));                    // Ghishniz ace is off suit: seat 2 wins
            Assert.Equal(1, hokm.table.team_1_dast);
            Assert.Equal(2, hokm.UserTurn);
            Assert.Equal(2, hokm.Histories.Last().winner);
            Assert.Equal(403, hokm.table.PutCardOnTable(40));                  // the winner's card of the last trick is not played again
        }

        [Theory]
        [InlineData(6, 3, 1, 1)]   // 7 to 3: one round point
        [InlineData(6, 0, 1, 2)]   // 7 to 0 by the king's team: two
        [InlineData(6, 0, 2, 3)]   // 7 to 0 against the king: three
        public void Hokm_a_round_is_won_at_seven_tricks(int team1Tricks, int team2Tricks, int kingTeam, int points)
        {
            HokmeLogic hokm = Hokm(new int[0], new int[0], new int[0], new int[0]);
            hokm.teamking = kingTeam;
            hokm.table.team_1_dast = team1Tricks;
            hokm.table.team_2_dast = team2Tricks;
            hokm.table.DastScore(2);
            hokm.table.CheckWinRound();
            Assert.Equal(points, hokm.table.team_1_round);
            Assert.Equal(0, hokm.table.team_1_dast);
        }

        [Fact]
        public void Bedel_follows_the_led_suit_in_every_trick_and_the_taker_scores_hearts_and_the_queen()
        {
            var bedel = new BedelLogic(100);
            int[][] hands = { new[] { 13, 14 }, new[] { 21, 0 }, new[] { 4, 5 }, new[] { 49, 26 } };
            for (int seat = 0; seat < 4; seat++)
            {
                bedel.Players[seat].Cards.Clear();
                foreach (int i in hands[seat]) { bedel.Cards[i].Myplayer = bedel.Players[seat]; bedel.Players[seat].Cards.Add(bedel.Cards[i]); }
            }
            bedel.Cards.ForEach(c => c.isActive = false);
            bedel.Cards[0].isActive = true;   // left over from an earlier trick
            bedel.Turn = 0;
            bedel.Cards[13].isActive = true;
            Assert.Equal(-1, bedel.table.PutCardOnTable(13));                  // Ghishniz led
            Assert.False(bedel.Cards[0].isActive);                              // seat 1 holds Ghishniz: its Del may not be played
            Assert.Equal(403, bedel.table.PutCardOnTable(0));
            Assert.Equal(-1, bedel.table.PutCardOnTable(21));
            Assert.Equal(-1, bedel.table.PutCardOnTable(4));                   // no Ghishniz: a Del
            Assert.Equal(1, bedel.table.PutCardOnTable(49));                   // the Pik queen; seat 1's Ghishniz 10 wins
            Assert.Equal(1 + 13, bedel.Players[1].Score);
            Assert.Equal(403, bedel.table.PutCardOnTable(21));                 // the winner's card of the last trick is not played again
        }

        [Theory]
        [InlineData(3, 3, 30)]    // bid made: 10 a trick
        [InlineData(0, 0, 50)]    // nil made
        [InlineData(4, 2, -40)]   // bid missed
        [InlineData(4, 6, 42)]    // overtricks: 1 each
        public void Spades_a_seat_scores_its_bid(int bid, int taken, int score)
        {
            var seat = new SpadesPlayers { TargetDast = bid, Dastvalue = taken };
            Assert.Equal(score, new ScoresSpades().SetTeamScore(seat));
        }

        [Fact]
        public void Spades_a_trump_chosen_again_keeps_its_score()
        {
            var spades = new SpadesManager();
            var ace = new SpadesCard { mode = SpadesCard.CardMode.Pik, Cardvalue = 13, Score = 13 };
            spades.PassoreCards.Add(ace);
            for (int round = 0; round < 3; round++) spades.NormalHokm((int)SpadesCard.CardMode.Pik);
            Assert.Equal(1300, ace.Score);
        }
    
        [Fact]
        public void Uno_a_refilled_draw_pile_keeps_each_card_in_one_place()
        {
            var uno = new UnoLogic(2);
            uno.GiveStartCards(7);
            while (uno.table.tableStorageCards.Count > 0) uno.table.PlayerTakeCard(uno.turn);   // the draw pile runs out
            LogicUnoCard card = uno.players[uno.turn].cards.First(c => c.active);
            Assert.True(uno.table.SendCardOnTable(card.index, true));                           // the played pile refills it
            Assert.Equal(new[] { card }, uno.table.tableCards);
            var places = uno.players.SelectMany(p => p.cards).Concat(uno.table.tableCards).Concat(uno.table.tableStorageCards);
            Assert.Equal(Enumerable.Range(0, 104), places.Select(c => c.index).OrderBy(i => i));
        }

        [Fact]
        public void Shelem_the_top_bidder_is_king_takes_the_six_extra_cards_and_declares_trump_with_the_first_card()
        {
            var shelem = new ShelemLogic();
            // The deck's ids are list positions, the two jokers last (52, 53), as the scene's cards are numbered.
            Assert.Equal(Enumerable.Range(0, 54).Select(i => (byte)i), shelem.cards.Select(c => c.id));
            Assert.Equal(ShelemCard.CardType.Joker, shelem.cards[52].type);
            shelem.StartBidding();
            Assert.All(shelem.players, p => Assert.Equal(12, p.cards.Count));
            Assert.Equal(6, shelem.table.kingExtraCards.Count);
            byte bidder = shelem.turn;
            Assert.False(shelem.ChangeBidderTurn(bidder, 100));            // not above the opening 100
            Assert.True(shelem.ChangeBidderTurn(bidder, 120));
            for (int pass = 0; pass < 3; pass++) Assert.True(shelem.ChangeBidderTurn(shelem.turn, 0));
            Assert.Equal(bidder, shelem.GetKing());
            Assert.Equal(ShelemLogic.State.RemoveExtraCards, shelem.gameState);
            Assert.Empty(shelem.GetExtraCards((byte)((bidder + 1) % 4)));  // only the king takes them
            Assert.Equal(6, shelem.GetExtraCards(bidder).Count);
            ShelemPlayer king = shelem.players[bidder];
            Assert.Equal(18, king.cards.Count);
            shelem.ApplyExtraCardsAndStartPlayFirstCard(bidder, king.cards.Where(c => c.type != ShelemCard.CardType.Joker).Take(6).Select(c => c.id).ToList());
            Assert.Equal(12, king.cards.Count);
            Assert.Equal(ShelemLogic.State.DeclaringHokm, shelem.gameState);
            Assert.Equal(bidder, shelem.turn);
            ShelemCard first = king.cards.First(c => c.type != ShelemCard.CardType.Joker);
            Assert.False(shelem.PlayCard(bidder, first.id, null));           // the first card must name the trump
            Assert.True(shelem.PlayCard(bidder, first.id, (byte)first.type));
            Assert.Equal(first.type, shelem.table.Hokme);
        }
    }
}
