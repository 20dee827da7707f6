/// <summary>
/// Declares no named values, so its only values are the default 0 and integers cast to it.
/// </summary>
public enum TypeRunGame
{
}
