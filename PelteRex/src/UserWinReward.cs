/*
 * Main unit amount given to a user, optionally tied to a presence record.
 */
using System;

[Serializable]
public class UserWinReward
{
    public long Id;
    public int IdUser;
    public long? PresentId;
    public int? IdMainUnit;
    public long? Amount;
    
}
