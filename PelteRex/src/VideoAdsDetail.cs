/*
 * One video ad slot: priority, main unit id and value.
 */
using System;

[Serializable]
public class VideoAdsDetail
{
    public int? Id;
    public int? VideoAdsId;
    public byte? Priority;
    public int? MainUnitId;
    public long? Value;
    
}
