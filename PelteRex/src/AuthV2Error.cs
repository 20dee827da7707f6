/*
 * Reads v2 error bodies from failed API results and maps them to Persian user messages. It also
 * validates four-digit OTP input and supplies a device id and user agent for auth requests. The
 * device id is persisted in PlayerPrefs on first use, so later calls return the same value.
 */
using UnityEngine;

public static class AuthV2Error
{
    public static bool TryParse<T>(ApiResult<T> result, out ApiV2ErrorBody error)
    {
        error = null;
        if (result.IsSuccess || string.IsNullOrEmpty(result.RawResponse))
            return false;

        try
        {
            error = Serializer.Deserialize<ApiV2ErrorBody>(result.RawResponse);
            // Example: a body of {"status":400} counts as a v2 error with code 0, so GetCode
            // returns 0 and ToFa gives the default message.
            return error != null && (error.code != 0 || error.status != 0 || !string.IsNullOrEmpty(error.msg));
        }
        catch
        {
            return false;
        }
    }

    public static int? GetCode<T>(ApiResult<T> result)
    {
        return TryParse(result, out var body) ? body.code : null;
    }

    public static string ToFa<T>(ApiResult<T> result)
    {
        // HTTP 401 is checked before parsing, so it gets its own fixed message whatever the body
        // contains.
        if (result.HttpStatus == 401)
            return "نشست شما منقضی شده. دوباره وارد شوید.";

        if (TryParse(result, out var body))
            return ToFa(body.code);

        return "خطا در ارتباط با سرور";
    }

    public static string ToFa(int code)
    {
        // Codes not listed, including 0 and 1111, fall through to the default message.
        return code switch
        {
            1101 => "شناسه دستگاه نامعتبر است.",
            1102 => "این ایمیل قبلاً ثبت شده است.",
            1103 => "این شماره قبلاً ثبت شده است.",
            1104 => "این نام کاربری قبلاً ثبت شده است.",
            1105 => "کد قبلاً ارسال شده؛ تا پایان زمان انتظار صبر کنید.",
            1106 => "کد واردشده اشتباه است.",
            1107 => "ابتدا درخواست ارسال کد بدهید.",
            1108 => "حسابی با این مشخصات پیدا نشد.",
            1109 => "رمز قبلاً تنظیم شده؛ رمز فعلی را وارد کنید.",
            1110 => "رمز فعلی اشتباه است.",
            1112 => "این دستگاه در لیست نیست.",
            1113 => "این دستگاه متعلق به این حساب نیست.",
            1114 => "برای این حساب رمز تعریف نشده است.",
            1115 => "رمز ورود اشتباه است.",
            _ => "انجام این عملیات ممکن نشد."
        };
    }
}

public static class AuthOtpRules
{
    public const int DigitCount = 4;
    public const int CooldownSeconds = 120;
    public const int VerifyWindowSeconds = 600;

    public static bool TryParseOtp(string raw, out int otp)
    {
        otp = 0;
        // int.TryParse accepts a sign, so the range check matters: "+123" passes the length test
        // but yields 123 and is rejected, and so is "0123". Any code that starts with 0 therefore
        // fails.
        if (string.IsNullOrWhiteSpace(raw) || raw.Length != DigitCount)
            return false;
        return int.TryParse(raw, out otp) && otp >= 1000 && otp <= 9999;
    }
}

public static class DeviceIdentity
{
    private const string PrefsKey = "Selvoro.DeviceGuid";

    public static string GetOrCreate()
    {
        // The stored id is returned first, so the id stays stable even if the system identifier
        // later changes.
        var g = PlayerPrefs.GetString(PrefsKey, string.Empty);
        if (!string.IsNullOrEmpty(g))
            return g;

        g = SystemInfo.deviceUniqueIdentifier;
        // An empty value or "n/a" is treated as unavailable and replaced by a random GUID in
        // hyphenated "D" form, which is 36 characters.
        if (string.IsNullOrEmpty(g) || g == "n/a")
            g = System.Guid.NewGuid().ToString("D");

        PlayerPrefs.SetString(PrefsKey, g);
        PlayerPrefs.Save();
        return g;
    }

    public static string GetUserAgent()
    {
        // Joins the device model and operating system with " / ".
        return SystemInfo.deviceModel + " / " + SystemInfo.operatingSystem;
    }
}
