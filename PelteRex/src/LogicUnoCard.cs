/*
 * A single Uno card: value, colour, ability, owning player and an active flag marking it playable
 * this turn.
 */
using static LogicUnoModes;

public class LogicUnoCard
{
    public LogicUnoPlayer myPlayer;
    public string name;
    public int index;
    public int value;
    public bool active;
    public CardColor color;
    public CardAbility ability;
    public CardState state;
    public void MoveCard(bool IsPlayerAct = false)
    {

    }
    public void CardActive(bool activity)
    {
       active = activity;
    }
}
