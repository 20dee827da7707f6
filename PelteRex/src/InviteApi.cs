using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Referral;

/// <summary>
/// Invite share summary, referral history, reward claim and referral code redemption.
/// </summary>
public class InviteApi : WebApiBase
{
    public InviteApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<ApiResult<InviteMeDto>> GetMyInvitesAsync(CancellationToken ct = default)
    {
        return GetAsync<InviteMeDto>(ApiRoutes.InvitesMe(), true, 5, ct);
    }

    public Task<ApiResult<InviteHistoryDto>> GetInviteHistoryAsync(CancellationToken ct = default)
    {
        return GetAsync<InviteHistoryDto>(ApiRoutes.InvitesHistory(), true, 5, ct);
    }

    /// <summary>
    /// claims eligible referral rewards.
    /// </summary>
    public Task<ApiResult<InviteClaimResultDto>> ClaimInviteRewardsAsync(CancellationToken ct = default)
    {
        // Sends an empty body object rather than null, unlike the coin mining and calendar claims.
        return PostAsync<InviteClaimResultDto>(ApiRoutes.InvitesClaim(), new EmptyRequestBody(), true, 5, ct);
    }

    /// <summary>
    /// redeems another account's referral code for the authenticated user.
    /// </summary>
    public Task<ApiResult<object>> ApplyReferralCodeAsync(string code, CancellationToken ct = default)
    {
        // The code is normalized before the empty check so whitespace-only input is rejected
        // locally.
        var normalized = InviteCode.Normalize(code);
        if (string.IsNullOrEmpty(normalized))
        {
            // Fails locally as an HTTP 400 with code 2030, so callers handle it like a server
            // rejection without a request being sent.
            return Task.FromResult(ApiResult<object>.Fail(
                ApiErrorKind.Http, "referral code is required", 400, null, 2030));
        }

        // The normalized code is sent, not the raw input.
        return PostAsync<object>(ApiRoutes.InvitesApply(), new InviteApplyRequest { code = normalized }, true, 5, ct);
    }
}
