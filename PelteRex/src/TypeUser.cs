/// <summary>
/// Kind of account a User record belongs to.
/// </summary>
public enum TypeUser
{
    GuestUser = 0,
    User = 1,
    LoginedUser = 2,
    Bot = 3,
}
