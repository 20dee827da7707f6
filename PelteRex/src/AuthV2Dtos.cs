/*
 * Serializable request and response shapes for the v2 auth API. They cover binding an email or
 * phone, OTP verification, changing the password, authentication, switching accounts by email, SMS
 * or username and password, device listing and unmapping, and error bodies.
 * LoginResponseV2.ToToken copies its token fields into a Token that AuthSession stores.
 */
using System;
using JetBrains.Annotations;

[Serializable, UsedImplicitly]
public class BindEmailRequest
{
    public string email;
}

[Serializable, UsedImplicitly]
public class BindPhoneRequest
{
    public string phone;
}

[Serializable, UsedImplicitly]
public class BindOtpBody
{
    /// <summary>
    /// Holds the integer that AuthOtpRules.TryParseOtp produces, which is in the range 1000 to
    /// 9999.
    /// </summary>
    public int otp;
}

[Serializable, UsedImplicitly]
public class ChangePasswordRequest
{
    public string pass;
    public string oldPass;
}

[Serializable, UsedImplicitly]
public class AuthenticateV2Request
{
    public string deviceGuid;
    public int? bundleVersionCode;
    /// <summary>کد دعوت اختیاری هنگام ورود/ثبت‌نام.</summary>
    public string referralCode;
}

[Serializable, UsedImplicitly]
public class SwitchEmailRequest
{
    public string deviceGuid;
    public string email;
    public string userAgent;
    public int? otp;
}

[Serializable, UsedImplicitly]
public class SwitchSmsRequest
{
    public string deviceGuid;
    public string phone;
    public string userAgent;
    public int? otp;
}

[Serializable, UsedImplicitly]
public class SwitchUserPassRequest
{
    public string deviceGuid;
    public string user;
    public string pass;
    public string userAgent;
}

[Serializable, UsedImplicitly]
public class OtpSendResponse
{
    public DateTime otpRetryAt;
    /// <summary>
    /// JsonIgnore keeps the RetryAt alias out of the JSON, so otpRetryAt is the only serialized
    /// field.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public DateTime RetryAt => otpRetryAt;
}

[Serializable, UsedImplicitly]
public class LoginResponseV2
{
    public int userId;
    public string accessToken;
    public DateTime accessTokenExpiration;
    public string refreshToken;
    public DateTime refreshTokenExpiration;
    public User user;
    public bool canEnterReferralCode;

    /// <summary>
    /// user and canEnterReferralCode are not copied; AuthSession.ApplyAsync handles them
    /// separately.
    /// </summary>
    public Token ToToken()
    {
        return new Token
        {
            UserId = userId,
            AccessToken = accessToken,
            AccessTokenExpiration = accessTokenExpiration,
            RefreshToken = refreshToken,
            RefreshTokenExpiration = refreshTokenExpiration
        };
    }
}

[Serializable, UsedImplicitly]
public class UserDeviceDto
{
    public int id;
    public string deviceGuid;
    public string userAgent;
    public DateTime createDate;
    public DateTime? lastUseDate;
}

[Serializable, UsedImplicitly]
public class UnmapDeviceRequest
{
    public string reason;
}

[Serializable, UsedImplicitly]
public class ApiV2ErrorIssue
{
    public int code;
    public string cause;
    public string msg;
}

/// <summary>
/// AuthV2Error.TryParse accepts this body when any of code, status or msg is set, while
/// ApiV2ErrorParser uses it only when code is non-zero.
/// </summary>
[Serializable, UsedImplicitly]
public class ApiV2ErrorBody
{
    public int status;
    public string title;
    public int code;
    public string msg;
    public string traceId;
    public ApiV2ErrorIssue[] issues;
}
