/// <summary>
/// Holds the shared enums: game mode, card color plus an All value, where a card currently sits,
/// and card abilities with explicit numeric codes 10 to 14.
/// </summary>
public class Uno_Modes
{
    public enum GameMode
    {
        Offline = 2,
        Online = 32
    }
    public enum CardColor
    {
        Yellow,
        Blue,
        Red,
        Green,
        All
    }
    public enum CardState
    {
        none,
        InPlayerHand,
        InStorageCards,
        InUssedCards,
    }
    public enum CardAbility
    {
        None = 0,

        DeletNextTurn = 11,
        ReturnTurn = 10,
        Take2Card = 12,
        ChangeColor = 13,
        Take4CardAndChangeColor = 14,


    }
}
