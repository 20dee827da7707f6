/*
 * Amount of a main unit given for an invited counter value, with a date.
 */
using System;

[Serializable]
public class UserInviteReward
{
    public int Id;
    public int? InvitedCounter;
    public int? IdMainUnit;
    public DateTime? Date;
    public int? Amount;
}
