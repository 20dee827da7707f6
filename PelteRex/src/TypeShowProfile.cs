/// <summary>
/// Whose profile PanelViewProfile shows: the signed-in user's or a friend's.
/// </summary>
public enum TypeShowProfile
{
    ViewProfile_User = 0,
    ViewProfile_Friend = 1,
}
