/*
 * Records a user's video ad and ad detail ids, with a time.
 */
using System;

[Serializable]
public class UserVideoAd
{
    public long Id;
    public int? UserId;
    public int? VideoAdsId;
    public int? VideoAdsDetailsId;
    public DateTime? DateTime;
}
