using System;
using System.Collections.Generic;
using System.Linq;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Cards
{
    // G4-G5: Hokm from the start.
    public sealed class HokmTests : CardsSession
    {
        [Fact]
        public void G4_hokm_offline_against_three_bots_to_the_victory_panel()
        {
            PlayOffline("Hokm");
            HokmeManager hokm = null;
            Assert.True(EngineHost.RunUntil(() => (hokm = HokmeManager._head) != null, Frames));
            bool picked = false, history = false;
            int played = 0;
            for (int step = 0; step < 40 && EngineHost.RunUntil(() => hokm.win_panel.gameObject.activeSelf || hokm.ChoiceHokmeOpition.activeInHierarchy
                       || hokm.server.UserTurn == 0 && hokm.PlayerList[0].Cards.Any(c => c.isactive) && !hokm.PlayerList[0].isused && hokm.table.Cards.Count < 4, Frames)
                   && !hokm.win_panel.gameObject.activeSelf; step++)
            {
                if (hokm.ChoiceHokmeOpition.activeInHierarchy) { Assert.False(picked); GameStart.Tap(hokm.ChoiceHokmeOpition.transform.Find("Pik").gameObject); picked = true; continue; }
                // The trick history, from the table's history button, holds one row per trick so far.
                if (!history && hokm.server.Histories.Count > 0)
                {
                    GameStart.Tap(hokm.win_panel.History_Btn_InGame);
                    Assert.True(hokm.menu.HistoryPanel.activeSelf);
                    Assert.Equal(hokm.server.Histories.Count, hokm.menu.historymatches.Count(m => m.IsActive));
                    history = true;
                }
                // Follow suit: with the led suit in hand, only that suit may be played.
                PassoreCard led = hokm.table.Cards.FirstOrDefault();
                var hand = hokm.PlayerList[0].Cards;
                if (led != null && hand.Any(c => c.mode == led.mode)) Assert.All(hand, c => Assert.Equal(c.mode == led.mode, c.isactive));
                PassoreCard card = hand.First(c => c.isactive);
                // Held, then let go over the table, above the hand (the hand's cancel place lies at the screen's bottom).
                GameStart.Drag(card.gameObject, new Vector2(0, 300));
                Assert.True(EngineHost.RunUntil(() => !hand.Contains(card), 200));
                played++;
            }
            Assert.True(hokm.win_panel.gameObject.activeSelf);
            Assert.True(played >= 7, "played " + played);
            Assert.True(history);
            // A team reached the room's rounds (one); the result panel's exit goes back to the main menu.
            Assert.True(hokm.server.table.team_1_round >= 1 || hokm.server.table.team_2_round >= 1);
            GameStart.Tap(hokm.win_panel.transform.Find("ExitButton").gameObject);
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
        }

        static TurnObject Turn(int chair) => new TurnObject { chairNumber = (byte)chair, StartTurnDateTime = DateTime.UtcNow, LengthTurnMiliSeconds = 30000 };

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void G5_hokm_online_as_a_player_or_a_viewer(bool viewer)
        {
            const ObjectForSend.StateEnum InGame = ObjectForSend.StateEnum.Hokm_InGame;
            if (viewer) Watch("Hokm"); else PlayOnline("Hokm");
            HokmeManager hokm = null;
            Assert.True(EngineHost.RunUntil(() => (hokm = HokmeManager._head) != null && hokm.network != null, Frames));
            HokmeNetwork net = hokm.network;
            if (viewer)
            {
                // The viewer asks for the game (1307) and the server's snapshot restores it (OnConnected): trump, hands, table.
                Assert.True(EngineHost.RunUntil(() => ClientSent(ObjectForSend.TodoEnum.Hokm_PlayerConnectAgain).Count > 0, Frames));
                Assert.True(hokm.PanelBlocker.activeSelf);
                ServerSends(ObjectForSend.TodoEnum.Hokm_PlayerConnectAgain, InGame, new HokmActionForSend { RoomId = RoomId, Mode = 1, King = 0,
                    tableCards = new List<int> { 3 }, ListCards = Enumerable.Range(0, 52).Where(c => c != 3).ToList(), UselessCards = new List<int>(), PlayersCardsCount = new List<int> { 13, 13, 12, 13 },
                    RoundTeam1 = 0, RoundTeam2 = 0, DastTeam1 = 0, DastTeam2 = 0 }, Turn(3));
                Assert.True(EngineHost.RunUntil(() => hokm.IsClientGetAllData, Frames));
                Assert.Equal(PassoreCard.CardMode.Khesht, hokm.HokmeMode);
                return;
            }
            // The player is ready (1340) and the starter's spin ends; the server deals the king (the player, the room's starter)
            // five cards (1301), the player picks the trump (1302).
            Assert.True(EngineHost.RunUntil(() => ClientSent(ObjectForSend.TodoEnum.Hokm_ReadyFromClient).Count > 0 && !hokm.turn_panel.gameObject.activeSelf, Frames * 4));
            int chair = hokm.Client_Index;
            // The trump's choice waits for the deal.
            Assert.False(hokm.ChoiceHokmeOpition.activeInHierarchy);
            ServerSends(ObjectForSend.TodoEnum.Hokm_StartGameFromServer, InGame, new HokmActionForSend { RoomId = RoomId, King = chair,
                ListCards = Enumerable.Range(0, 52).Where(c => c % 13 < 5).ToList(), RoundTeam1 = 0, RoundTeam2 = 0, DastTeam1 = 0, DastTeam2 = 0 }, Turn(chair));
            Assert.True(EngineHost.RunUntil(() => hokm.ChoiceHokmeOpition.activeInHierarchy, Frames));
            GameStart.Tap(hokm.ChoiceHokmeOpition.transform.Find("Pik").gameObject);
            Assert.True(EngineHost.RunUntil(() => ClientSent(ObjectForSend.TodoEnum.Hokm_ChooseHokmFromClient).Count > 0, Frames));
            ServerSends(ObjectForSend.TodoEnum.Hokm_ConfirmHokmFromServer, InGame, new HokmActionForSend { RoomId = RoomId, Mode = 0,
                ListCards = Enumerable.Range(0, 52).ToList() }, Turn(chair));
            HokmePlayer mine = hokm.PlayerList[0];
            Assert.True(EngineHost.RunUntil(() => mine.Cards.Count == 13 && mine.Cards.Any(c => c.isactive), Frames * 2));
            // A card dragged onto the table goes out with the card play's own code (1308).
            PassoreCard card = mine.Cards.First(c => c.isactive);
            GameStart.Drag(card.gameObject, new Vector2(0, 300));
            Assert.True(EngineHost.RunUntil(() => ClientSent(ObjectForSend.TodoEnum.Hokm_ActionFromClient).Count > 0, Frames));
            Assert.Equal(card.listindex, Serializer.Deserialize<HokmActionForSend>(ClientSent(ObjectForSend.TodoEnum.Hokm_ActionFromClient)[0].objectData[0]).Cardindex);
            Assert.Empty(ClientSent(ObjectForSend.TodoEnum.Hokm_ActionFromClientWasWrong));
            // The server confirms each card of the trick (1305): the player's own lands at its seat's place, then the next
            // chairs' first cards (chair c holds 13c..13c+12, chair 3 the trumps); the last card comes with the game's end
            // (1306): chair 3 takes the trick and its team the round, and the result panel shows.
            var table = new List<int>();
            for (int k = 0; k < 4; k++)
            {
                int c = (chair + k) % 4, played = k == 0 ? card.listindex : 13 * c;
                table.Add(played);
                var action = new HokmActionForSend { RoomId = RoomId, Mode = 0, Winner = k == 3 ? 3 : -1, Cardindex = played, tableCards = table.ToList(),
                    RoundTeam1 = 0, RoundTeam2 = k == 3 ? 1 : 0, DastTeam1 = 0, DastTeam2 = k == 3 ? 1 : 0 };
                List<int>[] hands = { action.Player_0_Cardindex, action.Player_1_Cardindex, action.Player_2_Cardindex, action.Player_3_Cardindex };
                for (int h = 0; h < 4; h++) hands[h].AddRange(Enumerable.Range(13 * h, 13).Except(table));
                if (k < 3) ServerSends(ObjectForSend.TodoEnum.Hokm_ActionConfirmFromServer, InGame, action, Turn((c + 1) % 4));
                else ServerSends(ObjectForSend.TodoEnum.Hokm_EndGameFromServer, InGame, action, Turn(3), Enumerable.Range(0, 4).Select(r => new GameResult {
                    RoomId = RoomId, ChairNumber = (byte)r, Score = r % 2 * 50, GameState = r % 2 == 1 ? GameResult.State.Win : GameResult.State.Lose }).ToList());
                Assert.True(EngineHost.RunUntil(() => hokm.table.Cards.Count == k + 1 || k == 3, Frames));
                if (k == 0) Assert.True(EngineHost.RunUntil(() => card.transform.parent == mine.TablePlace && !mine.Cards.Contains(card), Frames));
            }
            Assert.True(EngineHost.RunUntil(() => hokm.table.Cards.Count == 0 && hokm.win_panel.gameObject.activeSelf, Frames));
            Assert.Equal("1", (chair % 2 == 0 ? hokm.table.team2txt : hokm.table.team1txt).text);
        }
    }
}
