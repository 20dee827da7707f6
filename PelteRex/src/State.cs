/// <summary>
/// Panel state; config is the default every panel starts in.
/// </summary>
public enum State
{
    config = 0,
}
