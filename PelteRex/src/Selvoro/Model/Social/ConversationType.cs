namespace Selvoro
{
    /// <summary>
    /// Conversation kind; the number is the API's typeId (2 is a group, 3 a channel).
    /// </summary>
    public enum ConversationType
    {
        Private = 1,
    }
}
