/*
 * Serializable bug report: category id, body, registration time, user, optional room and presence
 * ids, extra data, a state value and the bundle version code.
 */
using System;

[Serializable]

public class ReportBug
{
    public long Id;
    
    public int IdReportBugCategory;
    
    public string Body;
    
    public DateTime? RegisterDateTime;
    
    public int IdUser;
    
    public long? IdRoom;
    
    public long? IdPresent;
    
    public string ExtraData;
    public int? StateIn;
    public int? BundleVersionCode;
    
}
