/*
 * Request bodies for the v2 profile update, session registration, lucky-spinner and video-ad
 * reward claims, and bug reports. Every UpdateMeRequest field is a reference or nullable type, so
 * any of them can be left null.
 */
using System;
using JetBrains.Annotations;

[Serializable, UsedImplicitly]
public class UpdateMeRequest
{
    public string username;
    public string name;
    public DateTime? birthDate;
    public byte? gender;
    public string avatar;
    public int? gameContentId;
    public string description;
    public int? profilePictureId;
}

[Serializable, UsedImplicitly]
public class AddSessionV2Request
{
    public int? bundleVersionCode;
}

[Serializable, UsedImplicitly]
public class SpinnerClaimV2Request
{
    public int luckySpinnerId;
    public int? luckySpinnerDetailsId;
}

[Serializable, UsedImplicitly]
public class VideoAdClaimV2Request
{
    public int videoAdsId;
    public int videoAdsDetailsId;
}

[Serializable, UsedImplicitly]
public class BugReportSubmitV2Request
{
    public int categoryId;
    public string body;
    /// <summary>
    /// roomId and presentId are long? while the other ids are int or int?, so they accept larger
    /// values.
    /// </summary>
    public long? roomId;
    public long? presentId;
    public string extraData;
    public int? stateIn;
    public int? bundleVersionCode;
}
