/// <summary>
/// Kinds of toast, each pinned to a fixed integer from 0 (Default) to 4.
/// </summary>
public enum ToastType
{
    Default = 0,
    Success = 1,
    Error = 2,
    Warning = 3,
    Info = 4,
}
