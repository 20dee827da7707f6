/// <summary>
/// What a bot asks for on its move: nothing yet, a card from the pile, or to play a card.
/// </summary>
public enum EnumStatusRequest
{
    WaitForMove = 0,
    TakeCardRequest = 1,
    ActionRequest = 2
}
