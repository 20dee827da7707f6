/// <summary>
/// Empty class with no fields or members.
/// </summary>
public class UserToRule
{
}
