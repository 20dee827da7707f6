/*
 * Provides Inspector context-menu actions that exercise the referral invite API and log what comes
 * back. Awake resolves the manager and the API object, and every action depends on it: if no
 * manager was found, _api stays null and each call throws inside its try, which is logged as an
 * error. Each async action awaits one API call, hands failures to LogFail and otherwise logs the
 * payload. TestApply also changes shared state by clearing the stored pending code and hiding the
 * code-entry UI for the current user.
 */
using System;
using System.Text;
using Cysharp.Threading.Tasks;
using Selvoro.Model.Referral;
using UnityEngine;

/// <summary>
/// Editor / play tester for referral flows.
/// </summary>
public class ReferralApiTester : MonoBehaviour
{
    [Header("Test inputs")]
    [SerializeField] private string applyCode = "";

    /// <summary>
    /// Optional in the Inspector; Awake falls back to SelvoroManager.Instance when this is left
    /// empty.
    /// </summary>
    [SerializeField] private SelvoroManager selvoroManager;

    /// <summary>
    /// Null when no manager could be resolved in Awake.
    /// </summary>
    private InviteApi _api;

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        // Reuses the manager's inviteApi when it has one, otherwise builds a new InviteApi bound
        // to the manager; the new instance is kept only in this field and is not stored back on
        // the manager.
        _api = selvoroManager != null
            ? (selvoroManager.inviteApi ?? new InviteApi(selvoroManager))
            : null;
    }

    [ContextMenu("Log canEnterReferralCode / eligibility")]
    public void TestLogEligibility()
    {
        // Any missing link in the chain gives userId 0, and that 0 is still passed to
        // ShouldShowCodeEntry below.
        int userId = selvoroManager?.userData?.user?.Id ?? 0;
        string userField = selvoroManager?.userData?.user?.ReferralCode;

        SelvoroLog.Log(
            $"[Referral] eligibility: userId={userId}, user.referralCode={userField}, " +
            $"lastCanEnter={ReferralEligibility.LastCanEnterReferralCode}, " +
            $"showEntry={ReferralEligibility.ShouldShowCodeEntry(userId)}, " +
            $"pending={ReferralPendingCode.PeekNormalized()}");
    }

    [ContextMenu("Test GET invites/me")]
    public async void TestGetMe()
    {
        // The method is async void, so nothing can await it; this try/catch is the only place its
        // exceptions get logged.
        try
        {
            ApiResult<InviteMeDto> result = await _api.GetMyInvitesAsync();
            if (!result.IsSuccess)
            {
                LogFail("ME", result);
                return;
            }

            InviteMeDto me = result.Value;
            // A successful result can still carry a null Value, so it is checked before any field
            // is read.
            if (me == null)
            {
                SelvoroLog.Warning("[Referral] ME success but payload is null.");
                return;
            }

            SelvoroLog.Log(
                $"[Referral] ME ok: code={me.referralCode}, totalInvited={me.totalInvited}, " +
                $"confirmed={me.confirmedCount}, pending={me.pendingCount}, " +
                $"coinsEarned={me.totalCoinsEarned}, levels={me.levels?.Count ?? 0}");

            // A missing levels list has already been logged as a count of 0, so there is nothing
            // more to print.
            if (me.levels == null)
            {
                return;
            }

            for (int i = 0; i < me.levels.Count; i++)
            {
                InviteLevelDto row = me.levels[i];
                SelvoroLog.Log($"  levels[{i}] level={row.level} amount={row.amount}");
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestGetMe failed: {ex}");
        }
    }

    [ContextMenu("Test GET invites/history")]
    public async void TestGetHistory()
    {
        try
        {
            ApiResult<InviteHistoryDto> result = await _api.GetInviteHistoryAsync();
            if (!result.IsSuccess)
            {
                LogFail("HISTORY", result);
                return;
            }

            InviteHistoryDto h = result.Value;
            // Counts fall back to 0 when the payload or either list is null; the nullable fields
            // in the log below then print as empty text.
            int claimableCount = h?.claimables?.Count ?? 0;
            int historyCount = h?.history?.Count ?? 0;

            SelvoroLog.Log(
                $"[Referral] HISTORY ok: claimableSum={h?.claimableSum}, " +
                $"claimableHasMore={h?.claimableHasMore}, claimables={claimableCount}, history={historyCount}");

            LogPayoutPreview("claimable", h?.claimables);
            LogPayoutPreview("history", h?.history);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestGetHistory failed: {ex}");
        }
    }

    [ContextMenu("Test POST invites/claim")]
    public async void TestClaim()
    {
        try
        {
            ApiResult<InviteClaimResultDto> result = await _api.ClaimInviteRewardsAsync();
            if (!result.IsSuccess)
            {
                LogFail("CLAIM", result);
                return;
            }

            InviteClaimResultDto c = result.Value;
            SelvoroLog.Log(
                $"[Referral] CLAIM ok: claimedSum={c?.claimedSum}, claimedCount={c?.claimedCount}");
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestClaim failed: {ex}");
        }
    }

    [ContextMenu("Test POST invites/apply")]
    public async void TestApply()
    {
        try
        {
            // The code is sent exactly as typed in the Inspector, and its default is empty.
            ApiResult<object> result = await _api.ApplyReferralCodeAsync(applyCode);
            if (!result.IsSuccess)
            {
                LogFail("APPLY", result);
                // Some failures still hide code entry for good, as the parser decides; the uid is
                // 0 when no user is loaded.
                if (ReferralErrorParser.ShouldHideCodeEntryPermanently(result))
                {
                    int uid = selvoroManager?.userData?.user?.Id ?? 0;
                    ReferralEligibility.HideCodeEntry(uid);
                    SelvoroLog.Log("[Referral] APPLY: hide code-entry UI for this account.");
                }

                return;
            }

            SelvoroLog.Log("[Referral] APPLY ok: http=200 (empty body). Refresh Friends incoming.");
            // On success the stored pending code is cleared and entry is hidden, so the UI stops
            // offering a code that has already been applied.
            ReferralPendingCode.Clear();
            int userId = selvoroManager?.userData?.user?.Id ?? 0;
            ReferralEligibility.HideCodeEntry(userId);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestApply failed: {ex}");
        }
    }

    private static void LogPayoutPreview(string label, System.Collections.Generic.List<InvitePayoutItemDto> rows)
    {
        if (rows == null)
        {
            return;
        }

        // Caps output at ten rows: a list of 25 logs indices 0 to 9, and a list of 3 logs all
        // three.
        int max = Mathf.Min(10, rows.Count);
        for (int i = 0; i < max; i++)
        {
            InvitePayoutItemDto row = rows[i];
            SelvoroLog.Log(
                $"  {label}[{i}] id={row.id} level={row.level} amount={row.amount} " +
                $"user={row.user?.userId}:{row.user?.username} " +
                $"claimableAt={row.claimableAt} claimedAt={row.claimedAt}");
        }
    }

    /// <summary>
    /// Generic so that failures from every result type share one format: the parser's error id,
    /// title and localized text, plus kind, HTTP status and raw error, all in one warning line.
    /// </summary>
    private static void LogFail<T>(string label, ApiResult<T> result)
    {
        int? id = ReferralErrorParser.GetErrorId(result);
        string title = ReferralErrorParser.GetErrorTitle(result);
        string fa = ReferralErrorParser.ToFa(result);

        StringBuilder sb = new StringBuilder();
        sb.Append($"[Referral] {label} failed: kind={result.ErrorKind}, http={result.HttpStatus}, ");
        sb.Append($"errorId={id}, title={title}, fa={fa}, error={result.Error}");

        SelvoroLog.Warning(sb.ToString());
    }
}
