/*
 * Amount of one game content item held by a user.
 */
using System;

[Serializable]
public class UserGameContent
{
    public long Id;
    public int? IdUser;
    public int? IdGameContent;
    public long? Amount;
    
}
