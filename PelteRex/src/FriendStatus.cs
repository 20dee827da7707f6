/// <summary>
/// Pairs a byte status id with its text description.
/// </summary>
public class FriendStatus
{
    public byte Id;
    public string Description;
}
