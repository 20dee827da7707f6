/// <summary>
/// Game.GameMode values: 2 is offline against bots, 32 online.
/// </summary>
public enum GameMode
{
    Offline = 2,
    Multiplayer = 4,
    Hybrid = 8,
    Online = 32,
}
