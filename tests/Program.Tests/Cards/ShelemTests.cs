using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G6: Shelem from the start, against the local engine.
    public sealed class ShelemTests : CardsSession
    {
        // The engine's seats act when their turn's timer ends, in real time (ShelemLogicInterface.StartTimer: Task.Delay of 30 s a
        // bid, 13 s a card), which game time's fixed steps do not shorten: the first trick's seats are waited for, bounded in
        // seconds; afterwards each other seat's timer is ended early, the seat sending what the engine's bot sends then
        // (a pass; its first playable card) once the table has settled.
        static bool Within(int seconds, Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            EngineHost.RunUntil(() => condition() || clock.Elapsed.TotalSeconds > seconds, int.MaxValue);
            return condition();
        }

        static void Settle(ShelemUIManager shelem)
        {
            EngineHost.RunUntil(() => !shelem.isCardMoving, Frames);
            EngineHost.RunUntil(() => false, 40);
        }

        [Fact]
        public void G6_shelem_from_the_start_bids_the_kings_extra_cards_trump_tricks_and_rounds_to_400()
        {
            PlayOffline("Shelem");
            ShelemUIManager shelem = null;
            Assert.True(EngineHost.RunUntil(() => (shelem = ShelemUIManager.Instance) != null
                && shelem.gameState == ShelemLogic.State.Bidding && shelem.players[0].cards.Count == 12, Frames));
            ShelemUIPlayer me = shelem.players[0];
            ShelemUIRemoveExtraCards extras = shelem.removeExtraCards;
            // The owner's hand is the engine's hand for the owner's chair, card by card.
            Assert.Equal(shelem.network.playersCards[me.id].OrderBy(i => i), me.cards.Select(c => c.id).OrderBy(i => i));
            Assert.Equal(Enumerable.Range(0, 54).Select(i => (byte)i), shelem.cards.Select(c => c.id));
            int rounds = 0;
            bool waited = false, dragged = false;
            for (int step = 0; step < 4000 && !shelem.finishGamePanel.panel.activeSelf; step++)
            {
                Settle(shelem);
                ShelemUIPlayer seat = shelem.players.Find(p => p.id == shelem.turn);
                bool mine = seat == me && me.isTurn;
                if (shelem.gameState == ShelemLogic.State.Bidding)
                {
                    // On the owner's turn the bid panel offers the bid above the top one: the first time, the player drags the
                    // scroller to its end (200) first. The raise puts the owner above the others, who pass.
                    if (mine && shelem.bidPanel.selectedBid > shelem.bidPanel.bid)
                    {
                        if (!dragged)
                        {
                            dragged = true;
                            // The drag ends a little short of the last cell, which snaps in (a cell met exactly doesn't snap).
                            GameStart.Drag(shelem.bidPanel.shelemUIBidScroller.gameObject, new Vector2(-1570, 0));
                            Assert.True(EngineHost.RunUntil(() => shelem.bidPanel.raiseButton.interactable && shelem.bidPanel.selectedBid == 200, 100));
                        }
                        GameStart.Tap(shelem.bidPanel.raiseButton.gameObject);
                    }
                    else if (seat != me && seat.isTurn) shelem.network.PostToServer_BidRequest(seat.id, 0);
                }
                else if (shelem.gameState == ShelemLogic.State.RemoveExtraCards && mine && extras.cards.Count == 6 && extras.cards.All(c => c.IsActive))
                {
                    // The owner is king: the six extra cards come to the king's panel. The king takes one into the hand, puts a
                    // card of the hand back, then presses Done; the engine takes those six as the king's trick.
                    Assert.True(me.isKing);
                    Assert.Equal(shelem.network.extraCards.OrderBy(i => i), extras.cards.Select(c => c.id).OrderBy(i => i));
                    ShelemUICard taken = extras.cards[0];
                    GameStart.Tap(taken.button.gameObject);
                    Assert.True(EngineHost.RunUntil(() => me.cards.Contains(taken) && extras.cards.Count == 5 && !shelem.isCardMoving, Frames));
                    Assert.False(extras.doneButton.interactable);
                    ShelemUICard back = me.cards.First(c => c != taken && c.IsActive);
                    GameStart.Tap(back.button.gameObject);
                    Assert.True(EngineHost.RunUntil(() => extras.cards.Count == 6 && extras.doneButton.interactable && !shelem.isCardMoving, Frames));
                    var put = extras.cards.Select(c => c.id).ToList();
                    GameStart.Tap(extras.doneButton.gameObject);
                    Assert.True(EngineHost.RunUntil(() => shelem.gameState == ShelemLogic.State.DeclaringHokm, Frames));
                    Assert.Equal(put.OrderBy(i => i), shelem.network.extraCards.OrderBy(i => i));
                    Assert.Contains(back.id, put);
                    Assert.Equal(12, me.cards.Count);
                    Assert.Contains(taken, me.cards);
                }
                else if (shelem.gameState == ShelemLogic.State.DeclaringHokm && mine && me.cards.Any(c => c.IsActive))
                {
                    // The king's first card declares its suit trump.
                    ShelemUICard first = me.cards.First(c => c.IsActive && c.type != ShelemCard.CardType.Joker);
                    GameStart.Tap(first.button.gameObject);
                    Assert.True(EngineHost.RunUntil(() => shelem.gameState == ShelemLogic.State.PlayingCard && shelem.table.hokme == first.type, Frames));
                    Assert.Same(shelem.setHokme.hokmesSprites[(int)first.type], shelem.setHokme.icon.sprite);
                    if (!waited)
                    {
                        // The other three seats play when their timers end; the trick goes to its winner, who leads the next.
                        int before = shelem.network.team0RoundScore + shelem.network.team1RoundScore;
                        Assert.True(Within(60, () => shelem.table.currentMatch.winnerPlayerId != null && shelem.table.tableCards.Count == 0 && !shelem.isCardMoving));
                        ShelemMatch trick = shelem.table.currentMatch;
                        Assert.Equal(first.id, trick.cardsPlayed[0]);
                        Assert.Equal(trick.winnerPlayerId, (byte)shelem.turn);
                        Assert.Equal(before + trick.score, shelem.network.team0RoundScore + shelem.network.team1RoundScore);
                        Assert.All(trick.cardsPlayed, id => Assert.Equal(ShelemCard.Position.InUsedCards, shelem.cards[id].position));
                        waited = true;
                    }
                }
                else if (shelem.gameState == ShelemLogic.State.PlayingCard && seat.isTurn && shelem.table.tableCards.Count < 4 && seat.cards.Any(c => c.IsActive))
                {
                    ShelemUICard card = seat.cards.First(c => c.IsActive);
                    // Follow suit: holding the led suit, only that suit lights up.
                    ShelemUICard led = shelem.table.tableCards.FirstOrDefault();
                    if (led != null && led.type != ShelemCard.CardType.Joker && seat.cards.Any(c => c.type == led.type))
                        Assert.All(seat.cards, c => Assert.Equal(c.type == led.type || c.type == ShelemCard.CardType.Joker && led.type == shelem.table.hokme, c.IsActive));
                    if (mine) GameStart.Tap(card.button.gameObject);
                    else shelem.network.PostToServer_PlayHokmeDeclaringCard(seat.id, card.id);
                }
                if (shelem.scorePanel.cellsParent.childCount > rounds)
                {
                    // A round's end: its score row with the teams' totals, then the next deal and bidding.
                    rounds = shelem.scorePanel.cellsParent.childCount;
                    var row = shelem.scorePanel.cellsParent.GetChild(rounds - 1).GetComponent<ShelemUIScoreDataCell>();
                    Assert.Equal((shelem.network.team0TotalScore.ToString(), shelem.network.team1TotalScore.ToString()), (row.team0NewScore.text, row.team1NewScore.text));
                    Assert.True(EngineHost.RunUntil(() => shelem.gameState == ShelemLogic.State.Bidding && me.cards.Count == 12 && !shelem.scorePanel.gameObject.activeSelf, Frames));
                    Assert.Equal(shelem.network.playersCards[me.id].OrderBy(i => i), me.cards.Select(c => c.id).OrderBy(i => i));
                }
            }
            // The game ends when a team has 400: the finish panel names the winners. A team that takes all 12 tricks has 400 at
            // once, so a game may end with its first round.
            Assert.True(shelem.finishGamePanel.panel.activeSelf);
            Assert.True(rounds >= 1 || Math.Max(shelem.network.team0TotalScore, shelem.network.team1TotalScore) == 400, "rounds " + rounds);
            var won = shelem.gameState;
            Assert.True(won == ShelemLogic.State.Team0Win ? shelem.network.team0TotalScore >= 400 : won == ShelemLogic.State.Team1Win && shelem.network.team1TotalScore >= 400);
            byte winner = (byte)(won - ShelemLogic.State.Team0Win);
            Assert.Equal(shelem.players.Find(p => p.id == winner).present.user.Name, shelem.finishGamePanel.firstWinnerName.text);
            // The in-game menu's exit, confirmed, leaves the game for the main menu.
            LeaveByMenuExit();
        }

        [Fact]
        public void Shelem_left_during_the_bidding_its_engine_plays_no_more_turns()
        {
            PlayOffline("Shelem");
            ShelemUIManager shelem = null;
            Assert.True(EngineHost.RunUntil(() => (shelem = ShelemUIManager.Instance) != null
                && shelem.gameState == ShelemLogic.State.Bidding && shelem.players[0].cards.Count == 12, Frames));
            ShelemNetwork network = shelem.network;
            LeaveByMenuExit();
            // Past the bid's timer (30 s), the left game's engine gives its network no next turn.
            TurnObject turn = network.turnObject;
            Within(31, () => false);
            Assert.Same(turn, network.turnObject);
        }

        // A card of the deck by suit and rank: ids run suit by suit (Hearts, Clubs, Diamonds, Spades), ranks 2 to Ace; 52, 53 the jokers.
        static byte Card(ShelemCard.CardType suit, int rank) => (byte)((int)suit * 13 + rank - 2);

        [Fact]
        public void Shelem_the_led_suit_is_followed_a_joker_follows_trump_and_the_trick_goes_to_the_highest_trump()
        {
            const ShelemCard.CardType H = ShelemCard.CardType.Hearts, C = ShelemCard.CardType.Clubs, D = ShelemCard.CardType.Diamonds, S = ShelemCard.CardType.Spades;
            var shelem = new ShelemLogic();
            shelem.StartBidding();
            byte king = shelem.turn;
            Assert.True(shelem.ChangeBidderTurn(king, 120));
            for (int pass = 0; pass < 3; pass++) Assert.True(shelem.ChangeBidderTurn(shelem.turn, 0));
            shelem.GetExtraCards(king);
            shelem.ApplyExtraCardsAndStartPlayFirstCard(king, new List<byte>());
            // The hands, seat by seat from the king: three cards each.
            byte[][] hands =
            {
                new[] { Card(C, 2), Card(H, 14), Card(S, 3) },
                new[] { Card(C, 14), Card(C, 5), Card(S, 9) },
                new byte[] { 52, Card(D, 2), Card(H, 3) },
                new[] { Card(D, 13), Card(H, 4), Card(S, 4) },
            };
            ShelemPlayer Seat(int i) => shelem.players[(king + i) % 4];
            for (int i = 0; i < 4; i++) { Seat(i).cards.Clear(); Seat(i).AddCard(hands[i].Select(id => shelem.cards[id]).ToList()); }
            Seat(0).StartTurn();
            void Plays(int seat, byte card, byte[] legal, byte? trump = null)
            {
                Assert.Equal((king + seat) % 4, shelem.turn);
                Assert.Equal(legal.OrderBy(i => i), Seat(seat).cards.Where(c => c.IsActive).Select(c => c.id).OrderBy(i => i));
                foreach (byte other in hands[seat].Where(id => !legal.Contains(id) && Seat(seat).cards.Any(c => c.id == id)))
                    Assert.False(shelem.PlayCard(shelem.turn, other, null));
                Assert.True(shelem.PlayCard(shelem.turn, card, trump));
            }
            int Points(int seat) => Seat(seat).team.CurrentRoundScore;
            int kingTeam = Points(0), otherTeam = Points(1);
            // The king's first card names clubs trump; clubs must follow; with no club a joker follows trump; void, anything.
            Plays(0, Card(C, 2), hands[0], (byte)C);
            Plays(1, Card(C, 5), new[] { Card(C, 14), Card(C, 5) });
            Plays(2, 52, new byte[] { 52 });
            Plays(3, Card(H, 4), hands[3]);
            // The joker takes it (5 a trick, 5 for a five, 15 for the black joker); its taker leads.
            Assert.Equal(kingTeam + 25, Points(2));
            Assert.Equal((king + 2) % 4, shelem.turn);
            // Diamonds led: the diamond follows; the king, void, throws an ace; a trump takes it over the led suit.
            Plays(2, Card(D, 2), new[] { Card(D, 2), Card(H, 3) });
            Plays(3, Card(D, 13), new[] { Card(D, 13) });
            Plays(0, Card(H, 14), new[] { Card(H, 14), Card(S, 3) });
            Plays(1, Card(C, 14), new[] { Card(C, 14), Card(S, 9) });
            Assert.Equal(otherTeam + 25, Points(1));
            Assert.Equal((king + 1) % 4, shelem.turn);
        }

        [Theory]
        [InlineData(true, 120, 130, 6, 130)]    // the king's team makes its bid: its points
        [InlineData(true, 120, 110, 6, -120)]   // short of the bid: minus the bid
        [InlineData(true, 120, 30, 0, -240)]    // no trick (the extra cards' points only): minus twice the bid
        [InlineData(true, 120, 200, 12, 400)]   // every trick: 400
        [InlineData(false, 120, 70, 6, 70)]     // the other team: its points
        [InlineData(false, 120, 170, 12, 400)]  // the other team takes every trick: 400
        public void Shelem_a_round_scores_the_kings_team_against_its_bid(bool king, int bid, int points, int tricks, int score)
        {
            var team = new ShelemTeam();
            if (king) team.SetTeamKing(bid);
            team.GetExtraCardsScore(points - 5 * tricks);
            for (int i = 0; i < tricks; i++) team.WinMatch(5);
            team.CalculateRoundScore();
            Assert.Equal(score, team.TotalScore);
        }

        [Fact]
        public void Shelem_the_engine_deals_round_after_round_until_a_team_has_400_and_then_ends_the_game()
        {
            // The local engine as the scene's network uses it (its turns are stamped with the program's server time), each
            // seat sending what its bot plays when its timer ends.
            Boot(Serve());
            Assert.True(EngineHost.RunUntil(() => SelvoroManager.Instance?.userData?.localData != null, Frames));
            var engine = new ShelemLogicInterface(null) { UseInternalTimer = false };
            var sent = new List<(ShelemAction action, ObjectForSend.TodoEnum todo)>();
            // Each reply as the network gets it: serialized when sent (its score rows are the engine's own list).
            engine.OnResponse = (action, turn, todo) => sent.Add((Serializer.Deserialize<ShelemAction>(Serializer.Serialize(action)), todo));
            ShelemLogic logic = engine.Logic;
            engine.HandleData(new ShelemAction(), ObjectForSend.TodoEnum.Shelem_Client_ReadyToPlay);
            for (int moves = 0; moves < 10000 && logic.gameState < ShelemLogic.State.Team0Win; moves++)
            {
                List<byte> act = logic.players[logic.turn].bot.OnTimerEnd(logic.turn);
                if (logic.gameState == ShelemLogic.State.Bidding)
                    engine.HandleData(new ShelemAction { actorId = act[0], topBidSelected = act[1] }, ObjectForSend.TodoEnum.Shelem_Client_Bidding);
                else if (logic.gameState == ShelemLogic.State.RemoveExtraCards)
                    engine.HandleData(new ShelemAction { actorId = act[0], extraCards = new List<byte>() }, ObjectForSend.TodoEnum.Shelem_Client_RemoveExtraCards);
                else
                    engine.HandleData(new ShelemAction { actorId = act[0], cardId = act[1], hokme = act.Count == 3 ? act[2] : null }, ObjectForSend.TodoEnum.Shelem_Client_PlayCardRequest);
            }
            var rounds = sent.Where(m => m.todo == ObjectForSend.TodoEnum.Shelem_Server_ResetGameAndStartBidding).ToList();
            (ShelemAction last, ObjectForSend.TodoEnum end) = sent.Last();
            Assert.Equal(ObjectForSend.TodoEnum.Shelem_Server_FinishGame, end);
            Assert.Single(sent, m => m.todo == ObjectForSend.TodoEnum.Shelem_Server_FinishGame);
            // Each round's end sends the score rows so far and the next deal; the last one ends the game.
            for (int r = 0; r < rounds.Count; r++)
            {
                Assert.Equal(r + 1, rounds[r].action.reoundScores.Count);
                Assert.Equal(ShelemLogic.State.Bidding, (ShelemLogic.State)rounds[r].action.gameState);
                Assert.All(rounds[r].action.playersCards, hand => Assert.Equal(12, hand.Count));
            }
            List<ShelemRoundScoreData> rows = last.reoundScores;
            Assert.Equal(rounds.Count + 1, rows.Count);
            for (int r = 0; r < rows.Count; r++)
            {
                ShelemRoundScoreData row = rows[r];
                int past0 = r == 0 ? 0 : rows[r - 1].team0TotalScore, past1 = r == 0 ? 0 : rows[r - 1].team1TotalScore;
                Assert.Equal((past0, past1), (row.team0PastTotalScore, row.team1PastTotalScore));
                int kingDelta = row.crownIconTeam == 0 ? row.team0TotalScore - past0 : row.team1TotalScore - past1;
                int otherDelta = row.crownIconTeam == 0 ? row.team1TotalScore - past1 : row.team0TotalScore - past0;
                // The round's 200 points (13 tricks at 5, the fives, tens, aces and jokers) go to the two teams, unless the king's
                // team fell short (minus the bid, or twice it without a trick) or a team took every trick (400).
                Assert.True(kingDelta == 400 || otherDelta == 400 || kingDelta == -row.selectedBid || kingDelta == -2 * row.selectedBid
                    || kingDelta >= row.selectedBid && kingDelta + otherDelta == 200, $"round {r}: {kingDelta} {otherDelta} bid {row.selectedBid}");
            }
            ShelemRoundScoreData final = rows.Last();
            var won = (ShelemLogic.State)last.gameState;
            Assert.Equal(won, logic.gameState);
            Assert.True(won == ShelemLogic.State.Team0Win ? final.team0TotalScore >= 400 : final.team1TotalScore >= 400 && final.team0TotalScore < 400);
            Assert.True(rows.Take(rows.Count - 1).All(row => row.team0TotalScore < 400 && row.team1TotalScore < 400));
            Assert.Equal((final.team0TotalScore, final.team1TotalScore), (last.team0TotalScore, last.team1TotalScore));
        }
    }
}
