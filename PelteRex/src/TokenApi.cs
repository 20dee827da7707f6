/*
 * Wraps the version-2 auth endpoints: binding an email or phone by OTP, changing the password, and
 * logging in by email, SMS, username and password, or device. It also lists and unmaps devices and
 * refreshes tokens. GetOtp starts an email or SMS login and stores the retry time and chosen type
 * on the current user. VerifyOtp later reads the entered code back from that user, verifies it,
 * and on success passes the login response to AuthSession.ApplyAsync. The refresh path saves a
 * rotated token to secure storage and then to live user data. The login, authenticate and refresh
 * calls pass false where the binding, device and password calls pass true.
 */
using Selvoro.Model.Referral;
using Selvoro.UI;
using System;
using System.Threading;
using System.Threading.Tasks;

public class TokenApi : WebApiBase
{
    public TokenApi(SelvoroManager selvoroManager) : base(selvoroManager) { }

    public Task<ApiResult<OtpSendResponse>> SendBindEmailOtpAsync(string email, CancellationToken ct = default)
    {
        return PostAsync<OtpSendResponse>(
         "/api/v2/auth/otp/send/email",
         new BindEmailRequest { email = email },
         true, ct: ct);
    }

    public Task<ApiResult<object>> VerifyBindEmailOtpAsync(int otp, CancellationToken ct = default)
    {
        return PostAsync<object>(
            "/api/v2/auth/otp/verify/email",
            new BindOtpBody { otp = otp },
            requireAuth: true,
            ct: ct);
    }

    public Task<ApiResult<OtpSendResponse>> SendBindPhoneOtpAsync(string phone, CancellationToken ct = default)
    {
        return PostAsync<OtpSendResponse>(
         "/api/v2/auth/otp/send/phone",
         new BindPhoneRequest { phone = phone },
         true, ct: ct);
    }

    public Task<ApiResult<object>> VerifyBindPhoneOtpAsync(int otp, CancellationToken ct = default)
    {
        return PostAsync<object>(
            "/api/v2/auth/otp/verify/phone",
            new BindOtpBody { otp = otp },
            requireAuth: true,
            ct: ct);
    }

    /// <summary>
    /// oldPass may be left null and is sent as given.
    /// </summary>
    public Task<ApiResult<object>> ChangePasswordAsync(string pass, string oldPass = null, CancellationToken ct = default)
    {
        var body = new ChangePasswordRequest { pass = pass, oldPass = oldPass };
        return PostAsync<object>("/api/v2/auth/password/change", body, true, ct: ct);
    }

    public Task<ApiResult<OtpSendResponse>> SwitchEmailSendAsync(string email, CancellationToken ct = default)
    {
        var body = BuildSwitchEmail(email, null);
        // Sending and verifying a switch login use the same endpoint; the send step is marked only
        // by a null otp in the body.
        return PostAsync<OtpSendResponse>("/api/v2/auth/login/email", body, false, ct: ct);
    }

    public Task<ApiResult<LoginResponseV2>> SwitchEmailVerifyAsync(string email, int otp, CancellationToken ct = default)
    {
        var body = BuildSwitchEmail(email, otp);
        return PostAsync<LoginResponseV2>("/api/v2/auth/login/email", body, false, ct: ct);
    }

    public Task<ApiResult<OtpSendResponse>> SwitchSmsSendAsync(string phone, CancellationToken ct = default)
    {
        var body = BuildSwitchSms(phone, null);
        return PostAsync<OtpSendResponse>("/api/v2/auth/login/sms", body, false, ct: ct);
    }

    public Task<ApiResult<LoginResponseV2>> SwitchSmsVerifyAsync(string phone, int otp, CancellationToken ct = default)
    {
        var body = BuildSwitchSms(phone, otp);
        return PostAsync<LoginResponseV2>("/api/v2/auth/login/sms", body, false, ct: ct);
    }

    public Task<ApiResult<LoginResponseV2>> SwitchUserPassAsync(string username, string pass, CancellationToken ct = default)
    {
        var body = new SwitchUserPassRequest
        {
            deviceGuid = DeviceIdentity.GetOrCreate(),
            user = username,
            pass = pass,
            userAgent = DeviceIdentity.GetUserAgent()
        };
        return PostAsync<LoginResponseV2>("/api/v2/auth/login/user", body, false, ct: ct);
    }

    public Task<ApiResult<System.Collections.Generic.List<UserDeviceDto>>> GetDevicesAsync(CancellationToken ct = default)
    {
        return GetAsync<System.Collections.Generic.List<UserDeviceDto>>(
            "/api/v2/auth/devices",
            requireAuth: true,
            ct: ct);
    }

    public Task<ApiResult<object>> UnmapDeviceAsync(int deviceId, string reason = null, CancellationToken ct = default)
    {
        var path = ApiRoutes.AuthV2DeviceUnmap(deviceId);
        // A null or empty reason sends no body at all, rather than an object with an empty reason.
        var body = string.IsNullOrEmpty(reason) ? null : new UnmapDeviceRequest { reason = reason };
        return PostAsync<object>(path, body, true, ct: ct);
    }

    public Task<ApiResult<LoginResponseV2>> AuthenticateDeviceAsync(
        int? bundleVersion = null,
        string referralCode = null,
        string deviceGuid = null,
        CancellationToken ct = default,
        int timeoutSeconds = 5)
    {
        // Precedence: explicit referralCode arg > pending deep-link capture.
        var resolvedReferral = InviteCode.Normalize(referralCode);
        // When no usable referralCode argument is given, the pending deep-link code read through
        // ReferralPendingCode.PeekNormalized is used instead.
        if (string.IsNullOrEmpty(resolvedReferral))
        {
            resolvedReferral = ReferralPendingCode.PeekNormalized();
        }

        var resolvedDeviceGuid = deviceGuid;
        // The device guid comes from the explicit argument first, then the stored user's
        // DeviceGuid, then DeviceIdentity.GetOrCreate. The null-conditional chain lets this run
        // before any user data exists.
        if (string.IsNullOrEmpty(resolvedDeviceGuid))
            resolvedDeviceGuid = selvoroManager?.userData?.user?.DeviceGuid;
        if (string.IsNullOrEmpty(resolvedDeviceGuid))
            resolvedDeviceGuid = DeviceIdentity.GetOrCreate();

        var body = new AuthenticateV2Request
        {
            deviceGuid = resolvedDeviceGuid,
            bundleVersionCode = bundleVersion,
            referralCode = string.IsNullOrEmpty(resolvedReferral) ? null : resolvedReferral
        };
        return PostAsync<LoginResponseV2>("/api/v2/auth/authenticate", body, requireAuth: false,
            timeout: timeoutSeconds, ct: ct);
    }

    public async Task<bool> GetOtp(GetOtpType type, string data)
    {
        // Empty data returns false without sending any request.
        if (string.IsNullOrEmpty(data)) return false;

        // Any type other than PhoneNumber, guid included, goes to the email endpoint.
        var r = type == GetOtpType.PhoneNumber
            ? await SwitchSmsSendAsync(data)
            : await SwitchEmailSendAsync(data);

        if (!r.IsSuccess) return false;

        // If the response has no RetryAt, the retry time is set 120 seconds from the current UTC
        // time, so a send at time t records t + 120 s.
        var retryAt = r.Value != null && r.Value.RetryAt != default
            ? r.Value.RetryAt
            : DateTime.UtcNow.AddSeconds(120);

        // Only the phone and email types record a retry time, but getOtpType is updated on every
        // successful send, whatever the type.
        switch (type)
        {
            case GetOtpType.PhoneNumber:
                selvoroManager.userData.user.PhoneNumberOtpExp = retryAt;
                break;
            case GetOtpType.EmailAddress:
                selvoroManager.userData.user.EmailOtpExp = retryAt;
                break;
        }
        selvoroManager.userData.user.getOtpType = type;
        return true;
    }

    public async Task<bool> GetOtp(GetOtpType type, User user)
    {
        // Unconfirmed values take precedence, so a pending new phone number or email receives the
        // code ahead of the confirmed one.
        var data = type == GetOtpType.PhoneNumber
            ? (user.PhoneNumberNotConfirmed ?? user.PhoneNumber)
            : (user.EmailNotConfirmed ?? user.Email);
        return await GetOtp(type, data);
    }

    public async Task<bool> VerifyOtp(GetOtpType type, User user, int? bundleVersion = null)
    {
        ApiResult<LoginResponseV2> r;
        // The guid type needs no OTP; it logs in by device.
        if (type == GetOtpType.guid)
        {
            // A null user leaves deviceGuid null, which lets AuthenticateDeviceAsync fall back to
            // a stored or generated id.
            r = await AuthenticateDeviceAsync(bundleVersion, deviceGuid: user?.DeviceGuid);
            if (!r.IsSuccess || r.Value == null) return false;
            // The session is applied only after a successful response with a body; failures leave
            // it untouched and return false.
            await AuthSession.ApplyAsync(selvoroManager, r.Value);
            return true;
        }

        // This returns false without a request when the user is null, the stored code does not
        // parse, or no identifier is available.
        if (!TryReadSwitchOtp(type, user, out var otp, out var identifier))
            return false;

        r = type == GetOtpType.PhoneNumber
            ? await SwitchSmsVerifyAsync(identifier, otp)
            : await SwitchEmailVerifyAsync(identifier, otp);

        if (!r.IsSuccess || r.Value == null) return false;
        await AuthSession.ApplyAsync(selvoroManager, r.Value);
        return true;
    }

    // ---------- Token refresh ----------

    /// <summary>Legacy entry point using <see cref="CancellationToken.None"/>;
    /// prefer <see cref="RequestRefresh"/> for new code.</summary>
    [Obsolete("Use RequestRefresh. Do not call.")]
    public Task<bool> GetNewToken(string refreshToken) => GetNewToken(refreshToken, CancellationToken.None);

    /// <summary>Refreshes the access token. Returns true only on a successful
    /// refresh that yields a token; false on failure or cancellation.</summary>
    [Obsolete("Use RequestRefresh. Do not call.")]
    public async Task<bool> GetNewToken(string refreshToken, CancellationToken ct)
    {
        var result = await RequestRefresh(refreshToken, ct);
        // Cancellation and other failures both return false and save nothing.
        if (result.ErrorKind == ApiErrorKind.Cancelled) return false;
        if (!result.IsSuccess || result.Value == null) return false;
        PersistRefreshedToken(result.Value.ToToken());
        return true;
    }

    /// <summary>Calls the public refresh endpoint. <c>requireAuth:false</c> — the refresh
    /// token is passed explicitly by <paramref name="refreshToken"/> as the bearer token,
    /// not read from stored user data. Empty body.</summary>
    public Task<ApiResult<LoginResponseV2>> RequestRefresh(string refreshToken, CancellationToken ct = default)
    {
        return PostAsync<LoginResponseV2>(
            "/api/v2/auth/refresh",
            body: null,
            requireAuth: false,
            ct: ct,
            authOverride: refreshToken);
    }

    /// <summary>Persists a rotated token and points the live session at it.</summary>
    private void PersistRefreshedToken(Token token)
    {
        // The token is written to secure storage first and then assigned to the live session.
        selvoroManager.fileManagerController.fileManager.SaveSecureKey(token);
        selvoroManager.userData.token = token;
    }

    /// <summary>
    /// Both the send and verify steps build their body here, so the two requests carry the same
    /// fields apart from otp.
    /// </summary>
    private static SwitchEmailRequest BuildSwitchEmail(string email, int? otp)
        => new SwitchEmailRequest
        {
            deviceGuid = DeviceIdentity.GetOrCreate(),
            email = email,
            userAgent = DeviceIdentity.GetUserAgent(),
            otp = otp
        };

    private static SwitchSmsRequest BuildSwitchSms(string phone, int? otp)
        => new SwitchSmsRequest
        {
            deviceGuid = DeviceIdentity.GetOrCreate(),
            phone = phone,
            userAgent = DeviceIdentity.GetUserAgent(),
            otp = otp
        };

    private static bool TryReadSwitchOtp(GetOtpType type, User user, out int otp, out string identifier)
    {
        // Outputs are reset first so they have defined values on every false return. identifier
        // may still be set when false is returned because the code failed to parse.
        otp = 0;
        identifier = null;
        if (user == null) return false;

        if (type == GetOtpType.PhoneNumber)
        {
            identifier = user.PhoneNumberNotConfirmed ?? user.PhoneNumber;
            // Both conditions must hold: AuthOtpRules.TryParseOtp must accept the stored phone
            // code, and the identifier must be non-empty.
            return AuthOtpRules.TryParseOtp(user.PhoneNumberOtp, out otp)
                   && !string.IsNullOrEmpty(identifier);
        }

        identifier = user.EmailNotConfirmed ?? user.Email;
        return AuthOtpRules.TryParseOtp(user.EmailOtp, out otp)
               && !string.IsNullOrEmpty(identifier);
    }

}
