/*
 * Serializable session record: user, IP, creation time and optional bundle version code.
 */
using System;

[Serializable]
public class Session
{
    public long Id;
    public int UserId;
    public string Ip;
    public DateTime CreateDateTime;
    public int? BundleVersionCode;
}
