namespace Selvoro.Model.Social
{
    /// <summary>
    /// Who sent a room message; a user's id goes in SenderUserId.
    /// </summary>
    public enum MessageSenderType : byte
    {
        User = 1,
    }
}
