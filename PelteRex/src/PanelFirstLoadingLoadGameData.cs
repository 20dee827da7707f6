/*
 * Runs the boot sequence as a chain of fire-and-forget async steps. Each step starts the next one
 * itself when it succeeds, rather than handing control back to a coordinator: internet check,
 * version check, device authentication, local file load, user fetch, bulk server fetch, socket
 * connect, then the main menu. Any failure ends the chain at a modal dialog whose buttons quit,
 * restart from the internet check, retry only the socket step, or switch to an offline path that
 * loads saved data from the device. Two instance run flags and a static login flag stop OnEnable
 * and the retry buttons from starting a second chain while the first three steps are running.
 * Fetched data is written into SelvoroManager.Instance.userData and mirrored to disk through the
 * file manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Network;
using PelteRex.Domain.Attribution;
using PelteRex.Domain.StoreCore;
using PelteRex.Domain.StoreCore.Channels;
using UIKit;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Boot loading: internet check → version check → device login → local data →
/// server data → socket connect → main menu. Every network step retries
/// independently and shows its own error dialog on failure.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class PanelFirstLoadingLoadGameData : PanelBase
{
    /// <summary>
    /// Lock object for attributionSyncedUserId. That field is written by
    /// SyncAttributionForLoggedInUser on the caller's side and cleared again from the failure path
    /// of the async sync.
    /// </summary>
    private static readonly object attributionSyncGate = new object();
    /// <summary>
    /// Id of the user whose attribution sync was last started; 0 means none is recorded, so the
    /// next SyncAttributionForLoggedInUser call starts one. Being static, it is shared by every
    /// instance of this panel.
    /// </summary>
    private static int attributionSyncedUserId;
    /// <summary>
    /// Static re-entry flag for CheckUserDataLoginTask. Because it is static, it also blocks the
    /// login step and the retry buttons of any other instance of this panel while an authentication
    /// is in progress.
    /// </summary>
    private static bool _loginInFlight;

    [Header("------------->  Panel Loading Private Setting")]
    public Slider slider;
    public Text txtVersion;
    public Text txtTaskStatus;

    // views:
    private PanelType nextPanel;
    private readonly Game game;

    /// <summary>
    /// Refreshed from the server only on the online path, just before the main menu opens.
    /// </summary>
    public InboxRedDotManager dotManager;
    /// <summary>
    /// Optional reference. When it is missing, EnterSelvoroOnline logs a warning and pending inbox
    /// banners are not shown.
    /// </summary>
    public InboxBannerAutoShower AutoShower;
    /// <summary>
    /// Last release record fetched by CheckUpdateTask. It is kept as a field because the update
    /// dialog buttons call GetNewVersion with it after CheckUpdateTask has already finished.
    /// </summary>
    private SelvoroRelease selvoroRelease;
    /// <summary>
    /// Attempt count for every retry loop in the chain. The countdown loops run from this value
    /// down to 1 and the login loop counts up to it, so 0 skips the requests entirely and goes
    /// straight to that step's failure dialog.
    /// </summary>
    public byte numberOfTryForAnyStep = 5;
    /// <summary>
    /// Pause in milliseconds, awaited at the start of most steps after the status text and slider
    /// are set and before the step's network or disk work.
    /// </summary>
    public byte awaitForAnyTask = 10;
    /// <summary>
    /// The two flags below are set for the duration of CheckInternetConnectionTask and
    /// CheckUpdateTask and cleared in their finally blocks. Together with _loginInFlight they gate
    /// every restart of the chain.
    /// </summary>
    [Space(30f)]
    public bool CheckInternetConnectionTaskRun = false;
    public bool checkUpdateTaskRun = false;

    void Awake()
    {
        // Shows the application version from the player settings in the version label.
        txtVersion.text = "V " + Application.version;
    }

    private void OnEnable()
    {
        // Progress values set later run from 2 up to 39 against this maximum of 40. The offline
        // path jumps straight to 33.
        slider.maxValue = 40;
        slider.value = 2;
        AnalyticsManager.LogEvent("Loading_Initial_SliderValue");
        // Starts the chain only when none of the three guarded steps is running, so disabling and
        // re-enabling the panel mid-boot does not start a second chain.
        if (!CheckInternetConnectionTaskRun
            && !_loginInFlight
            && !checkUpdateTaskRun)
            CheckInternetConnectionTask();

        AnalyticsManager.LogEvent("PanelFirstLoadingLoadGameData:Start");
    }

    void Start()
    {
    }

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    /// <summary>
    /// Checks connectivity up to numberOfTryForAnyStep times with 250 ms between attempts and no
    /// pause after the last one; with the default of 5 that is at most four pauses, about one
    /// second of waiting. The first success starts CheckUpdateTask and leaves the loop. If every
    /// attempt returns false, or any attempt throws, the internet dialog is shown instead.
    /// </summary>
    public async UniTaskVoid CheckInternetConnectionTask()
    {
        SelvoroLog.Info("CheckInternetConnectionTask Run");
        slider.value = 2;
        // Set before the first await, so a retry click during the awaits below is rejected; the
        // finally block clears it on every exit path.
        CheckInternetConnectionTaskRun = true;

        try
        {
            txtTaskStatus.text = "درحال بررسی اتصال به اینترنت...";
            await Task.Delay(awaitForAnyTask);
            bool isConnected = false;

            for (int i = numberOfTryForAnyStep; i > 0; i--)
            {
                isConnected = await SelvoroManager.Instance.appApi.CheckInternetConnectionAsync(default);

                if (isConnected)
                {
                    SelvoroLog.Success("Internet Connect");
                    slider.value = 3;
                    AnalyticsManager.LogEvent("Loading_Step_InternetCheck_Success");
                    // Fire-and-forget call. CheckUpdateTask runs synchronously up to its first
                    // await and sets checkUpdateTaskRun before control returns here. As a result,
                    // the guard flags are never all clear between these two steps.
                    CheckUpdateTask();
                    break;
                }

                // No pause follows the final attempt, so a total failure reaches the dialog
                // without extra delay.
                if (i > 1)
                    await Task.Delay(250);
            }

            if (!isConnected)
            {
                SelvoroLog.Warning("Dont Have internet Access");
                ShowInternetConnectionErrorDialog();
            }
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("CheckInternetConnectionTask failed (" + ex.GetType().Name + ")");
            ShowInternetConnectionErrorDialog();
        }
        finally
        {
            CheckInternetConnectionTaskRun = false;
        }
    }

    /// <summary>
    /// Offline choice on the internet dialog. It skips every online step and tries to run from data
    /// saved on the device.
    /// </summary>
    public void PopupInternetConnectionBtnCenterOfflineClick()
    {
        LoadUserFileTask();
    }

    public void PopupInternetConnectionBtnRightRetryClick()
    {
        // Restarts from the internet check only when no guarded step is running, so repeated taps
        // cannot start parallel chains.
        if (!CheckInternetConnectionTaskRun
            && !_loginInFlight
            && !checkUpdateTaskRun)
            CheckInternetConnectionTask();
    }

    // ##############################################################################################

    public async UniTaskVoid CheckUpdateTask()
    {
        // Fetches the release record with the same countdown retry as the internet check, then
        // compares the bundle version against two thresholds. For example, with
        // LastForceUpdateVersion 118 and BundleVersionCode 125: a build at 110 gets the forced
        // dialog, a build at 120 gets the optional dialog when ShowUpdate is set, and a build at
        // 125 goes straight to CheckUserDataLoginTask.
        SelvoroLog.Info("CheckUpdateTask Run");
        slider.value = 3;
        checkUpdateTaskRun = true;

        try
        {
            txtTaskStatus.text = "درحال بررسی ورژن برنامه...";
            await Task.Delay(awaitForAnyTask);
            // Cleared before the loop so that a release left over from an earlier run cannot pass
            // the null check after all attempts fail.
            selvoroRelease = null;

            for (int i = numberOfTryForAnyStep; i > 0; i--)
            {
                selvoroRelease = await SelvoroManager.Instance.appApi.GetSelvoroRelease();

                if (selvoroRelease != null)
                {
                    SelvoroLog.Success("Get version data");
                    AnalyticsManager.LogEvent("Loading_Step_CheckUpdate_Success");

                    int currentVersion = Utility.GetBundleVersion();
                    // A build below the forced version gets a dialog with only Quit and Update.
                    // Nothing continues the chain from it. An unreadable version (-1) is not forced.
                    if (currentVersion >= 0 && currentVersion < selvoroRelease.LastForceUpdateVersion)
                    {
                        SelvoroLog.Info("Force update available");
                        DialogRequest dialog = DialogRequest.Create("نسخه جدید رازی موجود است، برای ورود باید برنامه را بروزرسانی کنید")
                            .AddButton("خروج", DialogButtonStyle.Red, Quit)
                            .AddButton("بروزرسانی", DialogButtonStyle.Blue, PopupForceUpdateBtnRightUpdateClick)
                            .SetCloseOnBackground(false)
                            .Build();
                        PopupManager.Instance.ShowDialog(dialog);
                    }
                    else if (currentVersion < selvoroRelease.BundleVersionCode && selvoroRelease.ShowUpdate)
                    {
                        SelvoroLog.Info("Update available");
                        DialogRequest dialog = DialogRequest.Create("نسخه جدید رازی موجود است، در صورت تمایل برنامه را بروز رسانی کنید")
                            .AddButton("بعدا", DialogButtonStyle.Purple, PopupUpdateBtnLeftDontUpdateClick)
                            .AddButton("بروزرسانی", DialogButtonStyle.Blue, PopupUpdateBtnRightUpdateClick)
                            .SetCloseOnBackground(false)
                            .Build();
                        // The Later button continues the chain through
                        // PopupUpdateBtnLeftDontUpdateClick. The Update button only opens the
                        // store or download page and does not continue the chain.
                        PopupManager.Instance.ShowDialog(dialog);
                    }
                    else
                    {
                        CheckUserDataLoginTask();
                    }
                    // Leaves the retry loop whichever branch ran; only a null release is retried.
                    break;
                }

                if (i > 1)
                    await Task.Delay(250);
            }

            if (selvoroRelease == null)
            {
                SelvoroLog.Warning("Cant get version data");
                ShowVersionCheckErrorDialog();
            }
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("CheckUpdateTask failed (" + ex.GetType().Name + ")");
            ShowVersionCheckErrorDialog();
        }
        finally
        {
            checkUpdateTaskRun = false;
        }
    }

    private void GetNewVersion(SelvoroRelease selvoroRelease)
    {
        // Prefer the store channel's own update page; fall back to the
        // server-provided download address.
        IStoreChannel channel = StoreChannelManager.Current;
        // OpenUpdatePage is called only when the channel reports update support. Any result other
        // than Success falls through to the server-provided address.
        if (channel.SupportsUpdate && channel.OpenUpdatePage() == StoreChannelActionResult.Success)
        {
            return;
        }

        if (selvoroRelease != null && !string.IsNullOrEmpty(selvoroRelease.DownloadAddress))
        {
            Application.OpenURL(selvoroRelease.DownloadAddress);
        }
        else
        {
            StoreLog.Warning("GetNewVersion: no channel update URL and no server DownloadAddress.");
        }
    }

    /// <summary>
    /// Although this is the version dialog's retry button, it restarts from the internet check
    /// rather than calling CheckUpdateTask directly.
    /// </summary>
    public void PopupCantChackVersionUpdateBtnRightRetryClick()
    {
        if (!checkUpdateTaskRun
            && !_loginInFlight
            && !CheckInternetConnectionTaskRun)
            CheckInternetConnectionTask();
    }

    public void PopupForceUpdateBtnRightUpdateClick()
    {
        // Both update buttons reuse the release stored by the last successful CheckUpdateTask.
        GetNewVersion(selvoroRelease);
    }

    public void PopupUpdateBtnLeftDontUpdateClick()
    {
        // Later button on the optional update dialog. It continues the chain at device
        // authentication unless a guarded step is already running.
        if (_loginInFlight || CheckInternetConnectionTaskRun || checkUpdateTaskRun) return;
        CheckUserDataLoginTask();
    }

    public void PopupUpdateBtnRightUpdateClick()
    {
        GetNewVersion(selvoroRelease);
    }

    // ##############################################################################################

    public async UniTaskVoid CheckUserDataLoginTask()
    {
        // Single concern: authenticate the device. A second concurrent call
        // aborts here instead of authenticating again.
        if (_loginInFlight)
        {
            SelvoroLog.Warning("CheckUserDataLoginTask ignored: already running");
            return;
        }
        // Set synchronously right after the check and before any await, so two calls in the same
        // frame cannot both pass it; cleared in the finally block.
        _loginInFlight = true;

        try
        {
            SelvoroLog.Info("CheckUserDataLoginTask Run");
            slider.value = 4;
            txtTaskStatus.text = "درحال بررسی اطلاعات لاگین کاربر...";
            await Task.Delay(awaitForAnyTask);
            // The device identifier obtained here is the credential passed to
            // AuthenticateDeviceAsync on every attempt.
            string deviceID = DeviceIdentity.GetOrCreate();
            SelvoroLog.Warning("User is not login and must login");

            // Retry the whole device authentication with jittered backoff:
            // 1s / 2s / 4s / 8s, each with up to ±20% jitter (spreads retries
            // out so a recovering server isn't hit by a synchronized wave).
            int[] baseDelaysMs = new[] { 1000, 2000, 4000, 8000 };
            // Counts attempts that failed with ApiErrorKind.Timeout. The third such failure stops
            // the loop before its backoff, so at most three timed-out requests are sent.
            int timeoutRetries = 0;
            // Wall-clock cap on the whole login step.
            var authWatch = Stopwatch.StartNew();
            for (int attempt = 0; attempt < numberOfTryForAnyStep; attempt++)
            {
                // 15s step timeout covers the first request's socket warm-up /
                // TLS negotiation / handshake.
                var loginResult = await SelvoroManager.Instance.tokenApi.AuthenticateDeviceAsync(
                    Utility.GetBundleVersion(), null, deviceID, default, 15);

                // Success needs both the success flag and a non-null payload. ApplyAsync is
                // awaited before GetLocalDataFromDisk starts, so the later steps run with this
                // login already applied.
                if (loginResult.IsSuccess && loginResult.Value != null)
                {
                    await AuthSession.ApplyAsync(SelvoroManager.Instance, loginResult.Value, reconnectEcho: false);
                    SelvoroLog.Success("User is login");
                    AnalyticsManager.LogEvent("Loading_Step_CheckUserLogin_VerifySuccess");
                    GetLocalDataFromDisk();
                    // Returning from inside the try still runs the finally block. _loginInFlight
                    // is therefore cleared right after GetLocalDataFromDisk reaches its first
                    // await, and the later steps run with none of the three guard flags set.
                    return;
                }

                // Bounded retry: capped backoff, at most two extra timeout
                // attempts, stop on rejection.
                if (attempt == numberOfTryForAnyStep - 1) break;

                var kind = loginResult.ErrorKind;
                long httpStatus = loginResult.HttpStatus;
                // Failures that a retry cannot change end the loop at once: auth, deserialization,
                // configuration and cancellation errors, plus any 4xx status other than 429. For
                // example, an Http error with status 503 is retried, while one with status 401
                // stops immediately.
                bool authRejected = kind == ApiErrorKind.Auth
                                    || kind == ApiErrorKind.Deserialization
                                    || kind == ApiErrorKind.Configuration
                                    || kind == ApiErrorKind.Cancelled
                                    || (kind == ApiErrorKind.Http && httpStatus >= 400 && httpStatus < 500 && httpStatus != 429);
                if (authRejected)
                {
                    break;
                }
                // Stops once 45 s have passed since the step began, counting request time as well
                // as pauses.
                if (authWatch.Elapsed.TotalSeconds >= 45d)
                {
                    break;
                }

                // Worked example when every attempt times out: attempt 0 draws about 0.8–1.2 s
                // from the table, raised to 5 s; attempt 1 likewise waits 5 s; attempt 2 breaks
                // because timeoutRetries reaches 3. With plain server errors and five attempts,
                // the waits are about 1, 2, 4 and 8 s, each with ±20% jitter, and the index stays
                // on the last entry for any later attempt.
                int delay = baseDelaysMs[Mathf.Min(attempt, baseDelaysMs.Length - 1)];
                delay = Mathf.RoundToInt(delay * UnityEngine.Random.Range(0.8f, 1.2f));
                if (kind == ApiErrorKind.Timeout)
                {
                    if (++timeoutRetries > 2) break; // timeout budget spent, abort
                    // Survive a slow/cold first handshake on mobile: never replay
                    // a timed-out POST too quickly.
                    delay = Mathf.Max(delay, 5000);
                }
                // A 429 carrying Retry-After raises the wait to the server's value, clamped to
                // 0–15 s. Retry-After 30 gives 15000 ms, while Retry-After 3 leaves a larger
                // jittered or timeout wait in place.
                if (httpStatus == 429 && loginResult.RetryAfterSeconds.HasValue)
                {
                    int retryAfter = Mathf.Clamp(loginResult.RetryAfterSeconds.Value, 0, 15);
                    delay = Mathf.Max(delay, retryAfter * 1000);
                }
                // Hard ceiling of 15 s on any single pause, applied after the timeout and 429
                // adjustments.
                delay = Mathf.Min(delay, 15000);

                // Gives up now rather than sleeping past the 45 s budget. For example, at 40 s
                // elapsed a pending 8 s pause stops the loop.
                if (authWatch.Elapsed.TotalSeconds + delay / 1000.0 >= 45d)
                {
                    break;
                }
                await Task.Delay(delay);
            }
            // Reached when attempts run out or any break above fires; a rejected login and a
            // network failure both end in the same dialog.
            SelvoroLog.Warning("VerifyOtp Faild");
            ShowLoginConnectionErrorDialog();
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("CheckUserDataLoginTask failed (" + ex.GetType().Name + ")");
            ShowLoginConnectionErrorDialog();
        }
        finally
        {
            _loginInFlight = false;
        }
    }

    /// <summary>
    /// Ensures UserData.user.Id is set from the token's user id when it is still missing.
    /// </summary>
    private static void EnsureLoggedInUserIdFromToken()
    {
        // Without a token nothing is written. Otherwise a missing user object is created and a
        // zero Id is filled from the token; a non-zero Id is kept even if it differs from the
        // token's.
        var userData = SelvoroManager.Instance.userData;
        if (userData.token == null) return;
        if (userData.user == null) userData.user = new User();
        if (userData.user.Id == 0)
            userData.user.Id = userData.token.UserId;
    }

    /// <summary>Idempotent per user id: fire-and-forget attribution handshake for the logged-in user.</summary>
    private static void SyncAttributionForLoggedInUser()
    {
        EnsureLoggedInUserIdFromToken();
        int userId = ResolveLoggedInUserId();
        if (userId == 0)
        {
            SelvoroLog.Warning("Attribution sync skipped because the logged-in user ID is unavailable");
            return;
        }

        // The id is recorded under the lock before the sync starts. A second call for the same
        // user while the first is still running returns here, while a different user id replaces
        // the record and starts a new sync.
        lock (attributionSyncGate)
        {
            if (attributionSyncedUserId == userId)
            {
                return;
            }
            attributionSyncedUserId = userId;
        }

        // The returned task is discarded. Failures are handled inside SyncAttributionCoreAsync,
        // which clears the record so that a later call retries.
        _ = SyncAttributionCoreAsync(userId);
    }

    private static int ResolveLoggedInUserId()
    {
        // The token's user id wins and user.Id is the fallback. Every hop is null-conditional, so
        // a missing manager, user data, token or user yields 0.
        var userData = SelvoroManager.Instance?.userData;
        int direct = userData?.token?.UserId ?? 0;
        if (direct != 0) return direct;
        return userData?.user?.Id ?? 0;
    }

    private static async Task SyncAttributionCoreAsync(int userId)
    {
        try
        {
            // Consent is resolved before the user id is sent but applied after it. The three
            // tracker calls are awaited in order, and an exception in any of them skips the
            // remaining ones.
            ConsentSettings consent = SelvoroAttributionConsentGate.Resolve(null);
            if (!SelvoroAttributionConsentGate.HasStoredDecision())
            {
                SelvoroLog.Warning(
                    "Attribution consent has no stored decision; applying legacy parity (Analytics+Attribution granted). " +
                    "Wire a privacy prompt and call SelvoroAttributionConsentGate.SetDecision to replace this assumption.");
            }

            await SelvoroTracker.SetUserId(userId.ToString(CultureInfo.InvariantCulture));
            await SelvoroTracker.SetConsent(consent);
            await SelvoroTracker.FlushAsync();

            var status = SelvoroTracker.GetStatus();
            SelvoroLog.Info($"Attribution hub: state={status.State} providers={SelvoroTracker.DescribeProviders()}");
        }
        catch (Exception ex)
        {
            lock (attributionSyncGate)
            {
                // Clearing the record lets the next call for the same user start the sync again
                // instead of being treated as done.
                attributionSyncedUserId = 0;
            }
            SelvoroLog.Warning("Attribution sync failed (" + ex.GetType().Name + ")");
        }
    }

    public void PopupLoginBtnRightRetryClick()
    {
        // The login dialog's retry restarts the whole chain from the internet check, including the
        // version check.
        if (_loginInFlight || CheckInternetConnectionTaskRun || checkUpdateTaskRun) return;
        CheckInternetConnectionTask();
    }

    public async UniTaskVoid GetLocalDataFromDisk()
    {
        try
        {
            slider.value = 5;
            txtTaskStatus.text = "درحال باگزاری فایل ها از دستگاه...";
            await Task.Delay(awaitForAnyTask);

            // A failed local load is only logged; the chain still continues to the server fetch.
            if (!await SelvoroManager.Instance.fileManagerController.GetLocalDataFromFileAsync())
            {
                SelvoroLog.Warning("Cant load local data from disk");
            }
            else
            {
                AnalyticsManager.LogEvent("Loading_Step_GetLocalData_Success");
            }

            // This initialisation call has its own try, so its exception is logged and
            // GetUserDataFromServer still runs.
            try
            {
                GoftinoNetwork.Instance.GoftinoInitialize();
            }
            catch (System.Exception ex)
            {
                SelvoroLog.Warning("Goftino init skipped (" + ex.GetType().Name + ")");
            }

            GetUserDataFromServer();
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("GetLocalDataFromDisk failed (" + ex.GetType().Name + ")");
            ShowServerDataErrorDialog("Cant load local data from disk");
        }
    }

    public async UniTaskVoid GetUserDataFromServer()
    {
        try
        {
            slider.value = 5;
            txtTaskStatus.text = "درحال دریافت اطلاعات کاربر از سرور...";
            await Task.Delay(awaitForAnyTask);

            // Countdown retry as in the earlier steps. A null user is retried, but an exception
            // from GetMeAsync skips the remaining attempts and goes to the catch.
            User tempUser = null;
            for (int i = numberOfTryForAnyStep; i > 0; i--)
            {
                tempUser = await SelvoroManager.Instance.userApi.GetMeAsync();

                if (tempUser != null)
                {
                    SelvoroLog.Success("Get user data from server");
                    AnalyticsManager.LogEvent("Loading_Step_GetUserData_Success");

                    // The fetched user replaces the local one entirely and is marked as a
                    // logged-in user before the attribution sync reads its id.
                    SelvoroManager.Instance.userData.user = tempUser;
                    SelvoroManager.Instance.userData.user.typeUser = TypeUser.LoginedUser;

                    SyncAttributionForLoggedInUser();

                    // Accounts registered no more than a minute before the client's current UTC
                    // time are treated as new. For example, one registered 30 s earlier goes to
                    // the first profile panel, while one registered 5 minutes earlier goes
                    // straight to the bulk fetch.
                    if ((DateTime.UtcNow - SelvoroManager.Instance.userData.user.RegisterDateTime).TotalMinutes > 1)
                    {
                        GetAllDataNeedFromServerTask();
                    }
                    else
                    {
                        AnalyticsManager.LogEvent("Loading_Step_GetUserData_NewUser");

                        // The panel is shown first and then given its callback. The chain resumes
                        // only when that panel invokes ShowReferralCodePanelOrContinue.
                        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelProfileFirstUpdate207);
                        var button = SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelProfileFirstUpdate207].gameObject
                                                   .GetComponent<UserProfileFirstUpdatePanel>();
                        button.SetButtonClickSetCallback(ShowReferralCodePanelOrContinue);
                    }
                    break;
                }

                if (i > 1)
                    await Task.Delay(250);
            }

            if (tempUser == null)
                ShowServerDataErrorDialog("Cant get user data from server");
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("GetUserDataFromServer failed (" + ex.GetType().Name + ")");
            ShowServerDataErrorDialog("Cant get user data from server");
        }
    }

    /// <summary>
    /// Next step after the new-user profile panel. It shows the referral-code panel when
    /// ReferralEligibility allows it for this user id and the panel and its component exist. In
    /// every other case it starts GetAllDataNeedFromServerTask directly, so a missing panel does
    /// not stall the chain.
    /// </summary>
    private void ShowReferralCodePanelOrContinue()
    {
        var uiManager = SelvoroManager.Instance != null ? SelvoroManager.Instance.uiManager : null;
        int userId = SelvoroManager.Instance?.userData?.user != null ? SelvoroManager.Instance.userData.user.Id : 0;

        if (ReferralEligibility.ShouldShowCodeEntry(userId)
            && uiManager != null
            && uiManager.PanelDictionary != null
            && uiManager.PanelDictionary.ContainsKey(PanelType.PanelProfileReferralCode208)
            && uiManager.PanelDictionary[PanelType.PanelProfileReferralCode208] != null)
        {
            var referralPanel = uiManager.PanelDictionary[PanelType.PanelProfileReferralCode208]
                .GetComponent<UserProfileReferralCodePanel>();
            if (referralPanel != null)
            {
                // The callback is set before the panel is shown, so the bulk fetch starts from the
                // referral panel's button.
                referralPanel.SetButtonClickSetCallback(() => GetAllDataNeedFromServerTask());
                uiManager.ShowPanelOnThisPanel(PanelType.PanelProfileReferralCode208);
                return;
            }
        }

        GetAllDataNeedFromServerTask();
    }

    /// <summary>
    /// Runs fetch up to numberOfTryForAnyStep times, 250 ms apart, and returns the first result
    /// that isValid accepts. Exceptions from fetch or isValid are logged by message and count as a
    /// failed attempt, so the method returns null instead of throwing when nothing succeeds. With
    /// the default of 5 and a server that keeps failing, that is five calls and four pauses.
    /// </summary>
    private async Task<T> FetchWithRetry<T>(Func<Task<T>> fetch, Func<T, bool> isValid) where T : class
    {
        for (int i = numberOfTryForAnyStep; i > 0; i--)
        {
            try
            {
                T result = await fetch();
                if (isValid(result))
                    return result;
            }
            catch (System.Exception ex)
            {
                SelvoroLog.Warning(ex.Message);
            }

            if (i > 1)
                await Task.Delay(250);
        }
        return null;
    }

    private void ShowServerDataErrorDialog(string warningMessage)
    {
        // Shared failure dialog for every step from the local load onward. Its retry goes back to
        // the internet check, and it offers no offline button.
        SelvoroLog.Warning(warningMessage);
        DialogRequest dialog = DialogRequest.Create("مشکل در برقراری ارتباط و دریافت اطلاعات از سرور")
            .AddButton("خروج", DialogButtonStyle.Red, Quit)
            .AddButton("تلاش مجدد", DialogButtonStyle.Blue, PopupGetDataFromServerBtnRighRetryClick)
            .SetCloseOnBackground(false)
            .Build();
        PopupManager.Instance.ShowDialog(dialog);
    }

    /// <summary>
    /// Restarts the full boot chain from CheckInternetConnectionTask.
    /// </summary>
    public void PopupGetDataFromServerBtnRighRetryClick()
    {
        if (_loginInFlight || CheckInternetConnectionTaskRun || checkUpdateTaskRun) return;
        CheckInternetConnectionTask();
    }

    private void ShowLoginConnectionErrorDialog()
    {
        // Login failure dialog; its retry restarts from the internet check through
        // PopupLoginBtnRightRetryClick.
        DialogRequest dialog = DialogRequest.Create("مشکل در برقراری ارتباط و دریافت اطلاعات از سرور")
            .AddButton("خروج", DialogButtonStyle.Red, Quit)
            .AddButton("تلاش مجدد", DialogButtonStyle.Blue, PopupLoginBtnRightRetryClick)
            .SetCloseOnBackground(false)
            .Build();
        PopupManager.Instance.ShowDialog(dialog);
    }

    private void ShowInternetConnectionErrorDialog()
    {
        // The only dialog before authentication that offers offline play; its middle button loads
        // saved data instead of retrying.
        DialogRequest dialog = DialogRequest.Create("عدم دسترسی به سرور رازی\nاتصال خود به اینترنت را بررسی کنید")
            .AddButton("خروج", DialogButtonStyle.Red, Quit)
            .AddButton("آفلاین", DialogButtonStyle.Purple, PopupInternetConnectionBtnCenterOfflineClick)
            .AddButton("تلاش مجدد", DialogButtonStyle.Blue, PopupInternetConnectionBtnRightRetryClick)
            .SetCloseOnBackground(false)
            .Build();
        PopupManager.Instance.ShowDialog(dialog);
    }

    private void ShowVersionCheckErrorDialog()
    {
        DialogRequest dialog = DialogRequest.Create("عدم موفقیت در چک کردن ورژن برنامه\nاتصال خود به اینترنت را بررسی کنید")
            .AddButton("خروج", DialogButtonStyle.Red, Quit)
            .AddButton("تلاش مجدد", DialogButtonStyle.Blue, PopupCantChackVersionUpdateBtnRightRetryClick)
            .SetCloseOnBackground(false)
            .Build();
        PopupManager.Instance.ShowDialog(dialog);
    }

    private void ShowSocketConnectionErrorDialog()
    {
        // Both socket dialogs share handlers: retry repeats only the socket step, and offline
        // opens the main menu with the data already in memory.
        DialogRequest dialog = DialogRequest.Create("مشکل در ارتباط با سرویس بازی های آنلاین")
            .AddButton("خروج", DialogButtonStyle.Red, Quit)
            .AddButton("بازی آفلاین", DialogButtonStyle.Purple, PopupSocketConnectionBtnCenterOfflineClick)
            .AddButton("تلاش مجدد", DialogButtonStyle.Blue, PopupSocketConnectionBtnRighRetryClick)
            .SetCloseOnBackground(false)
            .Build();
        PopupManager.Instance.ShowDialog(dialog);
    }

    private void ShowSocketNotReadyDialog()
    {
        DialogRequest dialog = DialogRequest.Create("سرویس سوکت آماده نیست")
            .AddButton("خروج", DialogButtonStyle.Red, Quit)
            .AddButton("بازی آفلاین", DialogButtonStyle.Purple, PopupSocketConnectionBtnCenterOfflineClick)
            .AddButton("تلاش مجدد", DialogButtonStyle.Blue, PopupSocketConnectionBtnRighRetryClick)
            .SetCloseOnBackground(false)
            .Build();
        PopupManager.Instance.ShowDialog(dialog);
    }

    private void ShowOfflineCatalogMissingDialog()
    {
        // Shown when offline loading fails. Its retry attempts the online chain rather than
        // another file load.
        DialogRequest dialog = DialogRequest.Create("برای ورود به صورت آفلاین، حداقل یکبار باید به صورت آنلاین وارد شوید")
            .AddButton("خروج", DialogButtonStyle.Red, Quit)
            .AddButton("تلاش مجدد", DialogButtonStyle.Blue, PopupCantLoadUserFileBtnRightRetryClick)
            .SetCloseOnBackground(false)
            .Build();
        PopupManager.Instance.ShowDialog(dialog);
    }

    /// <summary>
    /// True when the server returned data. On failure, show the error dialog
    /// and return false — never a silent skip that proceeds half-initialised.
    /// </summary>
    private bool ValidateServerData(bool isValid, string warningMessage)
    {
        if (isValid)
            return true;
        ShowServerDataErrorDialog(warningMessage);
        return false;
    }

    public async UniTaskVoid GetAllDataNeedFromServerTask()
    {
        try
        {
            // Three phases: sync the clock offset with the server, fetch ten configuration sets in
            // parallel, then validate all of them before applying any. ConnectToSocketTask starts
            // only after the last section is applied and the combined snapshot is saved.
            SelvoroLog.Info("GetAllDataNeedFromServerTask Run");
            slider.value = 6;
            txtTaskStatus.text = "درحال دریافت اطلاعات از سرور...";
            await Task.Delay(awaitForAnyTask);

            // Guards the objects the phases below write into. If no user or local data is present
            // at this point, the step ends at the server-data dialog.
            if (SelvoroManager.Instance.userData == null
                || SelvoroManager.Instance.userData.user == null
                || SelvoroManager.Instance.userData.localData == null)
            {
                ShowServerDataErrorDialog("Cant get user data from server");
                return;
            }

            // Server time — retry N times
            DateTime? tempServerTime = null;
            for (int i = numberOfTryForAnyStep; i > 0; i--)
            {
                // Unlike the GetMeAsync loop, this catch sits inside each attempt, so a throwing
                // call is retried just like a null result.
                try
                {
                    tempServerTime = await SelvoroManager.Instance.selvoroApi.GetUtcNow();
                }
                catch (System.Exception ex)
                {
                    SelvoroLog.Warning(ex.Message);
                }

                if (tempServerTime.HasValue)
                {
                    SelvoroLog.Success("Get Server Time");
                    AnalyticsManager.LogEvent("Loading_Step_GetServerTime_Success");

                    SelvoroManager.Instance.userData.localData.serverUtcNow = tempServerTime.Value;
                    SelvoroManager.Instance.userData.localData.clientUtcNow = DateTime.UtcNow;
                    // The offset is server minus client. With the server clock 5 s ahead, timeSpan
                    // is +5 s. It is saved to disk before the bulk fetches start.
                    SelvoroManager.Instance.userData.localData.timeSpan =
                        SelvoroManager.Instance.userData.localData.serverUtcNow
                        - SelvoroManager.Instance.userData.localData.clientUtcNow;
                    await SelvoroManager.Instance.fileManagerController.fileManager
                            .SaveLocalDataOnFileAsync(SelvoroManager.Instance.userData.localData);
                    break;
                }

                if (i > 1)
                    await Task.Delay(250);
            }

            if (!tempServerTime.HasValue)
            {
                ShowServerDataErrorDialog("Cant get Server Time from server");
                return;
            }

            slider.value = 15;
            txtTaskStatus.text = "درحال دریافت اطلاعات مورد نیاز از سرور...";
            await Task.Delay(awaitForAnyTask);

            // Captured once, so the user-units request uses the id of the user fetched by
            // GetUserDataFromServer.
            int userId = SelvoroManager.Instance.userData.user.Id;
            // All ten fetches start here without being awaited, so they run concurrently and retry
            // independently. Only the bot list also rejects an empty result.
            var botTask = FetchWithRetry(() => SelvoroManager.Instance.botApi.GetAllBot(), r => r != null && r.Count > 0);
            var userGameLevelTask = FetchWithRetry(() => SelvoroManager.Instance.userApi.GetCurrentUserGameLevels(), r => r != null);
            var gameConfigTask = FetchWithRetry(() => SelvoroManager.Instance.gameApi.GetGameConfig(), r => r != null);
            var chestConfigTask = FetchWithRetry(() => SelvoroManager.Instance.selvoroApi.GetChestConfig(), r => r != null);
            var marketConfigTask = FetchWithRetry(() => SelvoroManager.Instance.selvoroApi.GetMarketConfig(), r => r != null);
            var userMainUnitTask = FetchWithRetry(() => SelvoroManager.Instance.selvoroApi.GetUserMainUnits(userId), r => r != null);
            var spinnerConfigTask = FetchWithRetry(() => SelvoroManager.Instance.selvoroApi.GetSpinnerConfig(), r => r != null);
            var videoAdConfigTask = FetchWithRetry(() => SelvoroManager.Instance.selvoroApi.GetVideoAdConfig(), r => r != null);
            var reportConfigTask = FetchWithRetry(() => SelvoroManager.Instance.selvoroApi.GetReportConfig(), r => r != null);
            var lotteryTask = FetchWithRetry(() => SelvoroManager.Instance.selvoroApi.GetLotteryDetailed(), r => r != null);

            // FetchWithRetry catches exceptions from its fetches, so this wait ends once every
            // fetch has either succeeded or used up its attempts; the awaits below only read the
            // finished results.
            await Task.WhenAll(botTask, userGameLevelTask, gameConfigTask, chestConfigTask,
                marketConfigTask, userMainUnitTask, spinnerConfigTask, videoAdConfigTask,
                reportConfigTask, lotteryTask);

            List<Bot> listBot = await botTask;
            List<UserGameLevel> tempUserGameLevel = await userGameLevelTask;
            GameApi.GameConfigResponse gameConfig = await gameConfigTask;
            SelvoroApi.ChestConfig chestConfig = await chestConfigTask;
            SelvoroApi.MarketConfig marketConfig = await marketConfigTask;
            List<UserMainUnit> tempUserMainUnit = await userMainUnitTask;
            SelvoroApi.SpinnerConfig spinnerConfig = await spinnerConfigTask;
            SelvoroApi.VideoAdConfigResponse videoAdConfig = await videoAdConfigTask;
            SelvoroApi.ReportConfig reportConfig = await reportConfigTask;
            List<LotteryModel> tempLotteryModel = await lotteryTask;

            // ------------------------------------------------------------------
            // Validate every aggregate before touching ANY SelvoroManager state.
            // ------------------------------------------------------------------
            if (!ValidateServerData(listBot != null, "Cant get bot list from server"))
                return;
            // Every bot needs a user object, because the apply phase writes typeUser on it.
            for (int i = 0; i < listBot.Count; i++)
            {
                if (!ValidateServerData(listBot[i]?.user != null, "Cant get bot list from server"))
                    return;
            }
            if (!ValidateServerData(tempUserGameLevel != null, "Cant get UserGameLevel data from server"))
                return;
            if (!ValidateServerData(gameConfig?.Games != null, "Cant get games data from server"))
                return;
            if (!ValidateServerData(gameConfig.RoomConfigDefaults != null, "Cant get RoomConfigDefault from server"))
                return;
            if (!ValidateServerData(gameConfig.QuickMatchConfigs != null, "Cant get QuickMatchConfig from server"))
                return;
            if (!ValidateServerData(chestConfig?.Chests != null, "Cant get Chest data from server"))
                return;
            if (!ValidateServerData(chestConfig.ChestDetails != null, "Cant get ChestDetail data from server"))
                return;
            if (!ValidateServerData(chestConfig.ChestDetailsWeights != null, "Cant get ChestDetailsWeight data from server"))
                return;
            if (!ValidateServerData(chestConfig.ChestGames != null, "Cant get ChestGame data from server"))
                return;
            if (!ValidateServerData(marketConfig?.MainUnits != null, "Cant get MainUnit data from server"))
                return;
            if (!ValidateServerData(marketConfig.ShopItems != null, "Cant get MainUnitShopItem data from server"))
                return;
            if (!ValidateServerData(marketConfig.Platforms != null, "Cant get MarketPlatform data from server"))
                return;
            if (!ValidateServerData(tempUserMainUnit != null, "Cant get UserMainUnit data from server"))
                return;
            if (!ValidateServerData(spinnerConfig?.Spinners != null, "Cant get LuckySpinner data from server"))
                return;
            if (!ValidateServerData(spinnerConfig.Details != null, "Cant get LuckySpinnerDetail data from server"))
                return;
            if (!ValidateServerData(videoAdConfig?.VideoAds != null, "Cant get tempVideoAd data from server"))
                return;
            if (!ValidateServerData(videoAdConfig.Details != null, "Cant get VideoAdsDetail data from server"))
                return;
            if (!ValidateServerData(reportConfig?.BugCategories != null, "Cant get ReportBugCategory data from server"))
                return;
            if (!ValidateServerData(tempLotteryModel != null, "Cant get GetLottery data from server"))
                return;

            // ------------------------------------------------------------------
            // Apply every section and save the snapshots to disk.
            // ------------------------------------------------------------------
            SelvoroLog.Success("Get bot list from server");
            AnalyticsManager.LogEvent("Loading_Step_GetBotList_Success");
            // BotList and serverBot hold the same list instance. Each bot's user is tagged as a
            // bot and the list is saved to disk between the two assignments.
            SelvoroManager.Instance.BotList = listBot;
            for (int i = 0; i < listBot.Count; i++)
            {
                SelvoroManager.Instance.BotList[i].user.typeUser = TypeUser.Bot;
            }
            await SelvoroManager.Instance.fileManagerController.fileManager.SaveBotOnFileAsync(listBot);
            SelvoroManager.Instance.userData.serverBot = listBot;

            SelvoroLog.Success("Get UserGameLevel data from server");
            AnalyticsManager.LogEvent("Loading_Step_GetUserGameLevel_Success");
            SelvoroManager.Instance.userData.user.UserGameLevel = tempUserGameLevel;
            await SelvoroManager.Instance.fileManagerController.fileManager.SaveUserOnFileAsync(SelvoroManager.Instance.userData.user);

            SelvoroLog.Success("Get games data from server");
            AnalyticsManager.LogEvent("Loading_Step_GetAllGames_Success");
            SelvoroManager.Instance.userData.ServerGames = gameConfig.Games;
            await SelvoroManager.Instance.fileManagerController.fileManager.SaveGameOnFileAsync(gameConfig.Games);

            SelvoroLog.Success("Get RoomConfigDefault from server");
            AnalyticsManager.LogEvent("Loading_Step_GetRoomConfig_Success");
            SelvoroManager.Instance.userData.roomConfigDefault = gameConfig.RoomConfigDefaults;

            SelvoroLog.Success("Get QuickMatchConfig from server");
            AnalyticsManager.LogEvent("Loading_Step_GetQuickMatchConfig_Success");
            SelvoroManager.Instance.userData.quickMatchConfig = gameConfig.QuickMatchConfigs;

            SelvoroLog.Success("Get Chest data from server");
            AnalyticsManager.LogEvent("Loading_Step_GetChest_Success");
            SelvoroManager.Instance.userData.chest = chestConfig.Chests;

            SelvoroLog.Success("Get ChestDetail data from server");
            AnalyticsManager.LogEvent("Loading_Step_ChestDetail_Success");
            SelvoroManager.Instance.userData.chestDetail = chestConfig.ChestDetails;

            SelvoroLog.Success("Get ChestDetailsWeight data from server");
            AnalyticsManager.LogEvent("Loading_Step_ChestDetailsWeight_Success");
            SelvoroManager.Instance.userData.chestDetailsWeight = chestConfig.ChestDetailsWeights;

            SelvoroLog.Success("Get ChestGame data from server");
            AnalyticsManager.LogEvent("Loading_Step_ChestGame_Success");
            SelvoroManager.Instance.userData.chestGame = chestConfig.ChestGames;

            SelvoroLog.Success("Get MainUnit data from server");
            AnalyticsManager.LogEvent("Loading_Step_MainUnit_Success");
            SelvoroManager.Instance.userData.mainUnit = marketConfig.MainUnits;

            SelvoroLog.Success("Get MainUnitShopItem data from server");
            AnalyticsManager.LogEvent("Loading_Step_MainUnitShopItem_Success");
            SelvoroManager.Instance.userData.mainUnitShopItem = marketConfig.ShopItems;
            // Content items and invite rewards are not validated: a null from the server becomes
            // an empty list instead of failing the step.
            SelvoroManager.Instance.userData.contentShopItem = marketConfig.ContentItems ?? new List<ContentShopItem>();

            SelvoroLog.Success("Get MarketPlatform data from server");
            AnalyticsManager.LogEvent("Loading_Step_MarketPlatform_Success");
            SelvoroManager.Instance.userData.marketPlatform = marketConfig.Platforms;
            SelvoroManager.Instance.userData.userInviteReward = marketConfig.InviteRewards ?? new List<UserInviteReward>();

            SelvoroLog.Success("Get UserMainUnit data from server");
            AnalyticsManager.LogEvent("Loading_Step_UserMainUnit_Success");
            SelvoroManager.Instance.userData.userMainUnit = tempUserMainUnit;

            SelvoroLog.Success("Get LuckySpinner data from server");
            AnalyticsManager.LogEvent("Loading_Step_LuckySpinner_Success");
            SelvoroManager.Instance.userData.luckySpinner = spinnerConfig.Spinners;

            SelvoroLog.Success("Get LuckySpinnerDetail data from server");
            AnalyticsManager.LogEvent("Loading_Step_LuckySpinnerDetail_Success");
            SelvoroManager.Instance.userData.luckySpinnerDetail = spinnerConfig.Details;

            SelvoroLog.Success("Get tempVideoAd data from server");
            AnalyticsManager.LogEvent("Loading_Step_VideoAd_Success");
            SelvoroManager.Instance.userData.videoAd = videoAdConfig.VideoAds;

            SelvoroLog.Success("Get VideoAdsDetail data from server");
            AnalyticsManager.LogEvent("Loading_Step_VideoAdsDetail_Success");
            SelvoroManager.Instance.userData.videoAdsDetail = videoAdConfig.Details;

            SelvoroLog.Success("Get ReportBugCategory data from server");
            AnalyticsManager.LogEvent("Loading_Step_ReportBugCategory_Success");
            SelvoroManager.Instance.userData.reportBugCategory = reportConfig.BugCategories;

            SelvoroLog.Success("Get GetLottery data from server");
            AnalyticsManager.LogEvent("Loading_Step_GetLottery_Success");
            SelvoroManager.Instance.userData.lotteryModel = tempLotteryModel;

            // Awaited inside the outer try, so an exception here ends the step at the server-data
            // dialog even though every section is already applied.
            await AuthSession.TryRefreshNotificationScheduleAsync(SelvoroManager.Instance);

            slider.value = 38;

            // The combined snapshot is saved from CloneForCatalogSave rather than from the live
            // userData object.
            await SelvoroManager.Instance.fileManagerController.fileManager
                    .SaveAllDataOnFileAsync(SelvoroManager.Instance.userData.CloneForCatalogSave());

            ConnectToSocketTask();
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("GetAllDataNeedFromServerTask failed (" + ex.GetType().Name + ")");
            ShowServerDataErrorDialog("Cant get data from server");
        }
    }

    public async UniTaskVoid ConnectToSocketTask()
    {
        try
        {
            SelvoroLog.Info("ConnectToSocketTask Run");
            slider.value = 39;
            txtTaskStatus.text = "در حال اتصال به سرویس بازی های آنلاین...";

            // Needs an access token and a user. The refresh token and user id are read from the
            // same objects and passed to Connect together with the access token.
            UserData tempUserData = SelvoroManager.Instance != null ? SelvoroManager.Instance.userData : null;
            if (tempUserData == null || tempUserData.token == null ||
                string.IsNullOrEmpty(tempUserData.token.AccessToken) || tempUserData.user == null)
            {
                SelvoroLog.Warning("cant connect to socket and authenticate");
                ShowSocketConnectionErrorDialog();
                return;
            }

            string token = tempUserData.token.AccessToken;
            string refreshToken = tempUserData.token.RefreshToken;
            int userId = tempUserData.user.Id;

            // An uninitialised socket service gets its own dialog, but with the same retry and
            // offline handlers as a failed connection.
            if (!SocketService.IsInitialized)
            {
                SelvoroLog.Warning("SocketService not initialized, cannot connect");
                ShowSocketNotReadyDialog();
                return;
            }

            SocketService.Instance.Connect(token, refreshToken, userId);

            // Wait up to 5 seconds for the socket to authenticate.
            float startTime = Time.timeSinceLevelLoad;
            // Polls once per frame via UniTask.Yield, measuring the 5 s window with
            // Time.timeSinceLevelLoad.
            while (!SocketService.Instance.State.IsAuthenticated
                   && startTime + 5f > Time.timeSinceLevelLoad)
            {
                await Cysharp.Threading.Tasks.UniTask.Yield();
            }

            if (!SocketService.Instance.State.IsAuthenticated)
            {
                SelvoroLog.Warning("cant connect to socket and authenticate");
                ShowSocketConnectionErrorDialog();
                return;
            }

            SelvoroLog.Success("connect to socket and authenticate");
            AnalyticsManager.LogEvent("Loading_Step_ConnectSocket_Success");
            slider.value = 39;
            // The success event below is logged after EnterSelvoroOnline returns, including when
            // it returns early because uiManager is null.
            EnterSelvoroOnline();
            AnalyticsManager.LogEvent("PanelFirstLoadingLoadGameData:End");
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("ConnectToSocketTask failed (" + ex.GetType().Name + ")");
            ShowSocketConnectionErrorDialog();
        }
    }

    public void PopupSocketConnectionBtnCenterOfflineClick()
    {
        // Enters the main menu with whatever data userData already holds; no files are loaded on
        // this path.
        EnterSelvoroOffline();
    }

    public void PopupSocketConnectionBtnRighRetryClick()
    {
        // Disconnects first when the service exists, so the retried step starts from a
        // disconnected socket.
        if (SocketService.IsInitialized)
            SocketService.Instance.Disconnect();
        ConnectToSocketTask();
    }

    public async UniTaskVoid LoadUserFileTask()
    {
        try
        {
            SelvoroLog.Info("LoadUserFileTask Run");
            slider.value = 33;
            txtTaskStatus.text = "در حال خواندن فایل ها از روی دستگاه...";
            await Task.Delay(awaitForAnyTask);

            // Success goes straight to the offline main menu; failure shows the dialog saying an
            // online login is required first.
            if (await SelvoroManager.Instance.fileManagerController.LoadAllDataFromDevice())
            {
                SelvoroLog.Success("Load all data");
                AnalyticsManager.LogEvent("Loading_Step_LoadUserFile_Success");
                EnterSelvoroOffline();
            }
            else
            {
                SelvoroLog.Warning("Cant Load Data");
                ShowOfflineCatalogMissingDialog();
            }
        }
        catch (System.Exception ex)
        {
            SelvoroLog.Warning("LoadUserFileTask failed (" + ex.GetType().Name + ")");
            ShowOfflineCatalogMissingDialog();
        }
    }

    public void PopupCantLoadUserFileBtnRightRetryClick()
    {
        // Retry from the offline-missing dialog; it runs the online chain from the internet check
        // when no guarded step is running.
        if (_loginInFlight || CheckInternetConnectionTaskRun || checkUpdateTaskRun) return;
        CheckInternetConnectionTask();
    }

    public void EnterSelvoroOnline()
    {
        // Analytics receive an empty user id when no user is loaded.
        string userId = "";
        if (SelvoroManager.Instance.userData != null && SelvoroManager.Instance.userData.user != null)
        {
            userId = SelvoroManager.Instance.userData.user.Id.ToString();
        }
        StartCoroutine(SelvoroManager.Instance.GameAnalyticsStart(userId));
        // Does nothing when attribution has already been recorded for this user, for example by
        // GetUserDataFromServer earlier in the same chain.
        SyncAttributionForLoggedInUser();
        if (SelvoroManager.Instance.uiManager == null)
        {
            SelvoroLog.Error("[PanelFirstLoadingLoadGameData] uiManager is null");
            return;
        }
        nextPanel = PanelType.PanelMainMenu20;
        // The inbox badge refresh is triggered before the main menu is shown; the banner check
        // runs after it.
        dotManager.RefreshFromServer();
        SelvoroManager.Instance.uiManager.ShowPanel(nextPanel, true, 1);

        // Show pending inbox banners once the main menu is open.
        if (AutoShower != null) AutoShower.CheckAndShowPendingBanners();
        else SelvoroLog.Warning("[PanelFirstLoading] AutoShower is null — inbox banners will not popup");
    }

    public void EnterSelvoroOffline()
    {
        // Same analytics and attribution calls as the online path, but without the uiManager null
        // check, the inbox refresh or the pending banners.
        string userId = "";
        if (SelvoroManager.Instance.userData != null && SelvoroManager.Instance.userData.user != null)
        {
            userId = SelvoroManager.Instance.userData.user.Id.ToString();
        }
        StartCoroutine(SelvoroManager.Instance.GameAnalyticsStart(userId));
        SyncAttributionForLoggedInUser();
        nextPanel = PanelType.PanelMainMenu20;
        SelvoroManager.Instance.uiManager.ShowPanel(nextPanel, true, 1);
    }

    public void Quit()
    {
        SelvoroLog.Info("Quit App");
        // Application.Quit has no effect in the Unity editor and closes the player on device.
        Application.Quit();
    }
}
