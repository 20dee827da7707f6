/*
 * Serializable app release entry: bundle version code, version text, download address, show and
 * force update flags, last force-update version, release date and descriptions.
 */
using System;

[Serializable]

public class SelvoroRelease
{
    public int Id;
    public string Name;
    public int BundleVersionCode;
    public string Version;
    public string DownloadAddress;
    public bool ShowUpdate;
    public bool ForceUpdate;
    public int? LastForceUpdateVersion;
    public DateTime? ReleaseDate;
    public string UserDescription;
    public string DeveloperDescription;
}
