/*
 * Lists the social media rewards and claims one by id, building both routes with ApiRoutes and
 * returning ApiResult so failures keep their details.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.SocialMediaReward;

public class SocialMediaRewardApi : WebApiBase
{
    public SocialMediaRewardApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<ApiResult<List<SocialMediaRewardItem>>> GetSocialMediaRewardsAsync(CancellationToken ct = default)
    {
        return GetAsync<List<SocialMediaRewardItem>>(ApiRoutes.SocialMediaRewardsGet(), ct: ct);
    }

    public Task<ApiResult<List<SocialMediaRewardItem>>> ClaimSocialMediaRewardAsync(int id, CancellationToken ct = default)
    {
        // The claim posts no body and reads back a full reward list rather than a single item.
        return PostAsync<List<SocialMediaRewardItem>>(ApiRoutes.SocialMediaRewardsClaim(id), null, ct: ct);
    }
}
