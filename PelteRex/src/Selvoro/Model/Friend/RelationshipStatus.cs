namespace Selvoro.Model.Friend
{
    /// <summary>
    /// The signed-in user's relationship to another user, as the friends API reports it.
    /// </summary>
    public enum RelationshipStatus
    {
        None,
        RequestSent,
        RequestReceived,
        Friends,
        Blocked,
    }
}
