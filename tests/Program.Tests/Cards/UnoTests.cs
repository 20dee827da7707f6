/*
 * Plays Uno through the game's own table: offline against bots up to the result panel, and online
 * with scripted server messages, as a player or as a viewer. Each test waits for uno_manager.head
 * to appear, drives turns with taps and drags, and checks the dealt hands or what the client sent.
 */
using System;
using System.Linq;
using ProgramStart;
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
            // The game's log line for the end of an offline game is the only end signal the loop
            // uses.
            bool Ended() => Logged("Uno:Game:Offline:End");
            // At most 200 rounds. Each round waits until the game ends, the color choice shows, or
            // it is the player's turn with cards in hand. The loop stops when that wait times out
            // or the game has ended.
            for (int step = 0; step < 200 && EngineHost.RunUntil(() => Ended() || uno.table.ChangeColorPanel.gameObject.activeInHierarchy
                       || uno.turn == me.index && uno.TurnedPlayer == me && me.cards.Count > 0, Frames) && !Ended(); step++)
            {
                // The color choice is answered by tapping R, and the round starts over without a
                // move.
                if (uno.table.ChangeColorPanel.gameObject.activeInHierarchy) { GameStart.Tap(uno.table.ChangeColorBoard.Find("R").gameObject); EngineHost.Step(); continue; }
                int count = me.cards.Count;
                uno_card card = me.cards.FirstOrDefault(c => c.active);
                // The first card marked active is played; when none is, a card is drawn from
                // TakeCard.
                if (card == null) { GameStart.Tap(uno.table.transform.Find("TakeCard").gameObject); drawn++; }
                else
                {
                    // Dragging the card 300 units up plays it onto the table.
                    GameStart.Drag(card.gameObject, new Vector2(0, 300));
                    played++;
                }
                // Every move must pass the turn, change the hand size or end the game within 400
                // frames.
                Assert.True(EngineHost.RunUntil(() => uno.TurnedPlayer != me || me.cards.Count != count || Ended(), 400));
            }
            Assert.True(Ended());
            Assert.True(played > 0, $"played {played}, drew {drawn}");
            // The result panel's exit leaves the game for the main menu.
            Assert.True(EngineHost.RunUntil(() => uno.victory.gameObject.activeInHierarchy, Frames));
            GameStart.Tap(uno.victory.transform.Find("ExitButton").gameObject);
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void G8_uno_online_as_a_player_or_a_viewer(bool viewer)
        {
            const ObjectForSend.StateEnum InGame = ObjectForSend.StateEnum.Uno_InGameButDontNeedReciveData;
            if (viewer) Watch("Uno"); else PlayOnline("Uno");
            uno_manager uno = null;
            Assert.True(EngineHost.RunUntil(() => (uno = uno_manager.head) != null && uno.network != null, Frames));
            // Four hands of seven by chair, then the table card.
            var hands = Enumerable.Range(0, 4).Select(c => Enumerable.Range(c * 7, 7).ToList()).ToList();
            var turn = new TurnObject { chairNumber = 0, StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 30000 };
            if (viewer)
            {
                // The viewer asks for the game's state (3507); the server's state (3508) deals it through UpdateGameState.
                Assert.True(EngineHost.RunUntil(() => ClientSent(ObjectForSend.TodoEnum.Uno_ClientGetUpdateGame).Count > 0, Frames));
                Assert.False(uno.IsClientPlayer);
                ServerSends(ObjectForSend.TodoEnum.Uno_ServerUpdateGameState, InGame, new UnoAction { RoomId = RoomId, Turn = 0, PlayersCard = hands,
                    TableCard = 28, TableZarib = 1 }, turn);
                Assert.True(EngineHost.RunUntil(() => uno.UpdateClientData, Frames));
                // Each player's hand must be uno.cards at its chair's indexes, in that order.
                Assert.All(uno.players, p => Assert.Equal(hands[p.index].Select(i => uno.cards[i]), p.cards));
                return;
            }
            // The player is ready (3540); the server deals (3501) by chair.
            Assert.True(EngineHost.RunUntil(() => ClientSent(ObjectForSend.TodoEnum.Uno_ReadyFromClient).Count > 0, Frames * 4));
            Assert.True(uno.IsClientPlayer);
            ServerSends(ObjectForSend.TodoEnum.Uno_StartGameFromServer, InGame, new UnoAction { RoomId = RoomId, Turn = 0, PlayersCard = hands, TableCard = 28 }, turn);
            uno_player me = uno.players[0];
            Assert.True(EngineHost.RunUntil(() => me.cards.Count == 7, Frames));
            Assert.Equal(hands[me.index].Select(i => uno.cards[i]), me.cards);
            // On the player's turn a playable card dragged to the table goes to the server (3502).
            uno_card card = null;
            Assert.True(EngineHost.RunUntil(() => (card = me.cards.FirstOrDefault(c => c.active)) != null, Frames));
            GameStart.Drag(card.gameObject, new Vector2(0, 300));
            Assert.True(EngineHost.RunUntil(() => ClientSent(ObjectForSend.TodoEnum.Uno_ClientPlayCard).Count > 0, Frames));
            // The index sent is the played card's place in uno.cards, read back from the first
            // Uno_ClientPlayCard message.
            Assert.Equal(uno.cards.IndexOf(card), Serializer.Deserialize<UnoAction>(ClientSent(ObjectForSend.TodoEnum.Uno_ClientPlayCard)[0].objectData[0]).CardIndex);
        }
    }
}
