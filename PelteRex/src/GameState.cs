/// <summary>
/// Availability of a game, compared with Game.State; 0 is not listed and only Active can be played.
/// </summary>
public enum GameState
{
    Active = 1,
    Soon = 2,
    InWork = 3,
    Private = 4,
    Close = 5,
}
