/*
 * Links a user to an invited user, with a date and the ReferalCode string.
 */
using System;

[Serializable]
public class UserInvite
{
    public long Id;
    public int? IdUser;
    public int? InvitedIdUser;
    public DateTime? DateTime;
    public string ReferalCode;
}
