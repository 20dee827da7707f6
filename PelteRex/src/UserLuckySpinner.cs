/*
 * Records which spinner and spinner detail a user got, and when.
 */
using System;

[Serializable]
public class UserLuckySpinner
{
    public long Id;
    public int? UserId;
    public int? LuckySpinnerId;
    public int? LuckySpinnerDetailsId;
    public DateTime? DateTime;
}
