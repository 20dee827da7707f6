/// <summary>
/// How UiManager opens; PanelLogin1 starts without a user.
/// </summary>
public enum TypeOpenPanel
{
    PanelLogin1 = 1,
}
