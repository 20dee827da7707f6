/*
 * Applies a login response to the client session in a fixed order: it invalidates the socket's
 * account session, stores the token pair, records referral eligibility and saves the returned
 * user. It then refreshes the profile and the notification schedule, and finally reconnects the
 * socket with the new token. RefreshMeAsync discards a fetched profile if the token's user or the
 * socket's account generation changed while the request was in flight, so a late response cannot
 * overwrite a newer login.
 */
using System.Threading.Tasks;
using Network;

public static class AuthSession
{
    public static async Task ApplyAsync(SelvoroManager selvoro, LoginResponseV2 login, bool reconnectEcho = true)
    {
        if (selvoro == null || login == null)
            return;

        if (SocketService.IsInitialized)
            SocketService.Instance.InvalidateAccountSession();

        var token = login.ToToken();
        // Runs before RefreshMeAsync, so the user-id snapshot taken there reads the new token
        // rather than the previous account's.
        ApplyTokenPair(selvoro, token);
        ReferralEligibility.ApplyFromAuthenticate(login.userId, login.canEnterReferralCode);

        if (login.user != null)
        {
            login.user.typeUser = TypeUser.LoginedUser;
            selvoro.userData.user = login.user;
            selvoro.fileManagerController.fileManager.SaveUserOnFile(login.user);
        }

        await RefreshMeAsync(selvoro);
        await TryRefreshNotificationScheduleAsync(selvoro);

        // The reconnect comes last and uses the same token object, including any refresh token
        // that ApplyTokenPair copied into it.
        if (reconnectEcho)
            ReconnectEcho(token);
    }

    public static void ReconnectEcho(Token token)
    {
        if (!SocketService.IsInitialized || token == null)
            return;

        SocketService.Instance.Disconnect();
        SocketService.Instance.Connect(token.AccessToken, token.RefreshToken, token.UserId);
    }

    /// <summary>اعمال توکن قبل از هر تماس API؛ در صورت ارسال نکردن رفرش جدید، رفرش قبلی حفظ می‌شود.</summary>
    public static void ApplyTokenPair(SelvoroManager selvoro, Token token)
    {
        var previous = selvoro.userData != null ? selvoro.userData.token : null;
        // Example: the new token is for user 7 with an empty RefreshToken and the stored token is
        // for user 7 with refresh token "r1", so the new token keeps "r1". If the user ids differ,
        // the empty refresh token is stored as it is.
        if (token != null
            && string.IsNullOrEmpty(token.RefreshToken)
            && previous != null
            && !string.IsNullOrEmpty(previous.RefreshToken)
            && previous.UserId == token.UserId)
        {
            token.RefreshToken = previous.RefreshToken;
            SelvoroLog.Warning(
                "ApplyTokenPair kept existing refresh token");
        }

        // Assumes selvoro.userData is not null, unlike the null check above.
        selvoro.userData.token = token;
        selvoro.fileManagerController.fileManager.SaveSecureKey(token);
    }

    public static async Task RefreshMeAsync(SelvoroManager selvoro)
    {
        if (selvoro?.userApi == null)
            return;

        // The user id and socket generation are captured before the await; each is 0 when there is
        // no token or no initialized socket.
        var sessionUserId = selvoro.userData != null && selvoro.userData.token != null
            ? selvoro.userData.token.UserId
            : 0;
        var watchSession = SocketService.IsInitialized;
        var sessionGeneration = watchSession
            ? SocketService.Instance.AccountGeneration
            : 0;

        var user = await selvoro.userApi.GetMeAsync();
        if (user == null || selvoro.userData == null) return;

        // The generation check runs only if the socket was initialized when the call started.
        if (watchSession)
        {
            if (!SocketService.IsInitialized
                || SocketService.Instance.AccountGeneration != sessionGeneration)
                return;
        }

        var currentUserId = selvoro.userData.token != null ? selvoro.userData.token.UserId : 0;
        // Example: the snapshot is user 7, and another login switches the token to user 9 during
        // GetMeAsync, so the fetched profile is dropped.
        if (currentUserId != sessionUserId)
            return;

        user.typeUser = TypeUser.LoginedUser;
        selvoro.userData.user = user;
        selvoro.fileManagerController.fileManager.SaveUserOnFile(user);
    }

    /// <summary>
    /// برنامهٔ Push پس از لاگین/ثبت‌نام/دعوت و دریافت /auth/me واکشی می‌شود.
    /// </summary>
    public static async Task TryRefreshNotificationScheduleAsync(SelvoroManager selvoro)
    {
        if (selvoro == null)
            return;

        try
        {
            await NotificationSyncService.Ensure(selvoro).SyncNotificationsAsync();
        }
        catch (System.Exception e)
        {
            // Failures are logged and swallowed so that a sync error does not fail ApplyAsync
            // after the login is already applied.
            SelvoroLog.Warning($"[AuthSession] notification schedule skipped: {e.Message}");
        }
    }
}
