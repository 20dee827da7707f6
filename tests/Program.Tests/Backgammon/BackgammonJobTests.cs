using System.Linq;
using Program.Tests.Start;
using UnityEngine;
using Xunit;
using UObject = UnityEngine.Object;

namespace Program.Tests.Backgammon
{
    // G1-G2 from the start: the game grid's Backgammon tile, the info card, the room config, then the scene.
    public sealed class BackgammonJobTests : StartSession
    {
        static backgamon_manager Head => backgamon_manager.head;

        // The player's way from the main menu to the table: the tile, the offline (or online) button, the room config's confirm.
        static void OpenOffline()
        {
            // The grid's tile opens the info card with the catalog's two Backgammon entries (as PanelGameIcons pairs them).
            var games = SelvoroManager.Instance.userData.ServerGames.Where(g => g.Name == "Backgammon").ToList();
            var tile = new GameListForShow { Id = games[0].Id, Name = "Backgammon", State = games[0].State, gameOnline = games.First(g => g.GameMode == 32), gameOffline = games.First(g => g.GameMode == 2) };
            var info = UiManager.Instance.Panels.OfType<PanelGameInfo>().First();
            info.gameObject.SetActive(true);
            info.SetData(tile);
            EngineHost.Step();
            info.offlineButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelRoomConfig102), Frames));
            EngineHost.Step();
            UObject.FindFirstObjectByType<RoomConfigPanel>().confirmButton.onClick.Invoke();
        }

        static string Board() => string.Join("|", Head.lines.Concat(Head.Die_lines).Concat(Head.Win_lines).Select(l => string.Join(",", l.nuts.Select(n => n.Index))));
        static bool Victory() => Head.panel_victory.gameObject.activeSelf;
        static bool Still() => !Head.Nut_Movementing && !Head.DiceManager.DicesAnimation.Any(a => a.gameObject.activeSelf);
        // A point the player may click: its checker button is shown and it holds one of the player's (white) checkers.
        static backgamon_line Clickable() => Head.lines.Concat(Head.Die_lines).FirstOrDefault(l => l.Click_Button.activeSelf && l.nuts.Count > 0 && l.nuts.Last().Mode == backgamon_manager.Nutmode.white);
        static void Press(GameObject go) => go.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        [Fact]
        public void G1_offline_match_against_the_computer()
        {
            Boot(Serve());
            PlayToMainMenu();
            EngineHost.FixedStep = 0.05f;
            try
            {
                OpenOffline();
                backgamon_TestDice next = null;
                Assert.True(EngineHost.RunUntil(() => (next = UObject.FindFirstObjectByType<backgamon_TestDice>()) != null && Head && Head.Factor.nuts != null, Frames));
                int turns = 0, undos = 0;
                bool botMoved = false;
                string before = null;
                while (true)
                {
                    Assert.True(EngineHost.RunUntil(() => Victory() || Still() && Head.turn == 0 && Head.server.turn == 0 && Head.DiceManager.DiceButton.interactable && !Head.panel_Block.activeSelf, Frames * 4), "roll " + turns);
                    if (Victory()) break;
                    if (turns > 0 && Board() != before) botMoved = true;
                    // The developer panel sets the next roll: doubles from 6 down, so the player runs home fast.
                    next.Dice_0.text = next.Dice_1.text = (6 - turns % 3).ToString();
                    next.SetDicesValues();
                    Press(Head.DiceManager.DiceButton.gameObject);
                    turns++;
                    while (true)
                    {
                        backgamon_line line = null;
                        Assert.True(EngineHost.RunUntil(() => Victory() || Still() && (Head.turn != 0 || (line = Clickable()) != null || Head.DiceManager.Button_Done.activeSelf), Frames), "move " + turns);
                        if (Victory() || Head.turn != 0) break;
                        if (line == null) { Press(Head.DiceManager.Button_Done); break; }
                        string board = Board();
                        Press(line.Click_Button);
                        Assert.NotEqual(board, Board());
                        if (undos == 0)
                        {
                            Assert.True(EngineHost.RunUntil(Still, Frames));
                            Press(Head.DiceManager.Button_Undo);
                            Assert.True(EngineHost.RunUntil(() => Still() && Board() == board, Frames));
                            undos++;
                        }
                    }
                    before = Board();
                }
                Assert.True(botMoved);
                // The computer asked the engine the settings choose (wildbg); with no weights here it fell back to the rule bot.
                Assert.Contains(Head.server.players[1]._AiBot.logs, l => l.Contains("wildbg"));
                // The winner bore off all 15 and scored 1, 2 for a gammon or 3 for a backgammon; the panel says who won.
                int winner = Head.server.players[0].Score > 0 ? 0 : 1;
                Assert.Equal(15, Head.Win_lines[winner].nuts.Count);
                Assert.InRange(Head.server.players[winner].Score, 1, 3);
                Assert.Equal(Head.server.players[winner].Score.ToString(), Head.panel_victory.Winner_Score.text);
                Assert.Equal(winner == 0 ? "شما بردید" : "شما باختید", Head.panel_victory.StateText.text);
            }
            finally { EngineHost.FixedStep = 0; }
        }
    }
}
