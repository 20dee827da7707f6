/// <summary>
/// Enums shared by the Uno code for card colours, card location and card abilities.
/// </summary>
public class LogicUnoModes
{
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
        InUssedCards
    }
    public enum CardAbility
    {
        none = 0,
        /// <summary>
        /// Ability numbers equal the card values 10-14, which CreateCard casts directly.
        /// </summary>
        ReturnTurn = 10,
        DeletNextTurn = 11,
        Take2Card = 12,
        ChangeColor = 13,
        Take4CardAndChangeColor = 14,
    }
}
