/// <summary>
/// Holds only a nested parameterless, void-returning delegate type and no other members.
/// </summary>
public class MyEventHandeller
{
    #region define delegate
    public delegate void UpdateRoomUiEventHandeller();
    #endregion
}
