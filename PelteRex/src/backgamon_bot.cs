using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays an offline computer seat through the client, as a player would: roll, click the lines of
/// the AI's chosen move one by one, then Done. backgamon_manager.PlayBot starts Play_Bot again
/// after every roll and move, so each run makes one step; the logic bot's SetBotState picks it.
/// </summary>
public class backgamon_bot
{
    public backgamon_player player;
    public float Delay = 0.6f;
    private bool busy;
    private readonly List<(int, int)> plan = new List<(int, int)>();

    public backgamon_bot(backgamon_player player)
    {
        this.player = player;
    }

    public IEnumerator Play_Bot()
    {
        if (busy)
            yield break;
        busy = true;
        var head = backgamon_manager.head;
        yield return new WaitForSeconds(Delay);
        yield return new WaitUntil(() => !head.Nut_Movementing);
        busy = false;

        var server = head.server;
        if (!player.IsBot || head.FinishGame || head.turn != player.index || server.turn != player.index)
            yield break;

        switch (server.players[player.index].bot.SetBotState())
        {
            case 1902:
                plan.Clear();
                head.DiceManager.StartTakeDiceAnimation();
                break;
            case 1904:
                PlayMove();
                break;
            case 1906:
                head.DiceManager.Click_Done();
                break;
        }
    }

    /// <summary>
    /// The AI plans the whole turn on its first move (wildbg when its weights are loaded). A step
    /// the client or rules refuse falls back to the first legal line of the simple logic bot.
    /// </summary>
    private void PlayMove()
    {
        var head = backgamon_manager.head;
        var logic = head.server;
        if (logic.dice_manager.Selected_Nut.Count == 0)
        {
            logic.SetPlayerBot(player.index);
            logic.players[player.index]._AiBot.BestPlay(logic.dice_manager.Active_Dices);
            plan.Clear();
            plan.AddRange(logic.players[player.index]._AiBot.SelectedMove.Moves);
        }

        if (plan.Count > 0)
        {
            var (line, dice) = plan[0];
            plan.RemoveAt(0);
            if (Click(line, dice))
                return;
            plan.Clear();
        }

        var simple = logic.players[player.index].bot;
        int simpleLine = simple._Bot_ClickLine();
        if (simpleLine == -1 || !Click(simpleLine, simple.SelectedDiceIndex))
            head.DiceManager.Click_Done();
    }

    /// <summary>
    /// Selects the client die with index dice and clicks line (the bar for -1/24); true when the
    /// move was made.
    /// </summary>
    private bool Click(int line, int dice)
    {
        var head = backgamon_manager.head;
        backgamon_dice die = head.DiceManager.Active_Dices.Find(d => d.index == dice && (d.Mode == backgamon_dice.DiceMode.Active || d.Mode == backgamon_dice.DiceMode.ActiveAndSelected));
        if (die == null)
            return false;
        if (head.DiceManager.SelectedDice != null && head.DiceManager.SelectedDice != die && head.DiceManager.SelectedDice.Mode == backgamon_dice.DiceMode.ActiveAndSelected)
            head.DiceManager.SelectedDice.SetDiceState(backgamon_dice.DiceMode.Active);
        die.SetDiceState(backgamon_dice.DiceMode.ActiveAndSelected);

        int moves = head.server.dice_manager.Selected_Nut.Count;
        backgamon_line target = line >= 0 && line < 24 ? head.lines[line] : head.players[player.index].DeadLine;
        target.RequestToClick();
        return head.server.dice_manager.Selected_Nut.Count > moves;
    }
}
