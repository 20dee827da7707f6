
/// <summary>
/// Declares an empty class with no fields, properties or methods.
/// </summary>
public class ShelemEndPlayersTimerAct
{

}
