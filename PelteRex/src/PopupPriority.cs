/// <summary>
/// Queue order of dialogs and banners; a higher value is shown first.
/// </summary>
public enum PopupPriority
{
    Low = 0,
    Normal = 1,
    High = 2,
    Critical = 3,
}
