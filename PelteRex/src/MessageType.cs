/// <summary>
/// Room messages about a player's connection, kept beside the socket todo codes.
/// </summary>
public enum MessageType
{
    PlayerDisconnect,
    PlayerReConnect,
    PlayerQuiteGame
}
