/*
 * Runs the social media reward list request and the claim request from the component's context
 * menu and writes each outcome to SelvoroLog. Awake builds the one SocialMediaRewardApi that both
 * menu actions share, so the actions only work after the component has awoken. Both actions pass
 * their result to LogList. LogList formats a failure through SocialMediaRewardErrorParser and a
 * success as a short preview of the items.
 */
using System;
using Selvoro.Model.SocialMediaReward;
using UnityEngine;

public class SocialMediaRewardApiTester : MonoBehaviour
{
    [SerializeField]
    private SelvoroManager selvoroManager;

    [Header("Test inputs")]
    [SerializeField]
    private int claimId = 1;

    private SocialMediaRewardApi _api;

    private void Awake()
    {
        // When the inspector field is left empty, the manager falls back to the
        // SelvoroManager.Instance singleton, and the api is built with whatever that yields.
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        _api = new SocialMediaRewardApi(selvoroManager);
    }

    /// <summary>
    /// Context menu methods are async void, so exceptions from the awaited call are caught here
    /// because nothing else would observe them.
    /// </summary>
    [ContextMenu("Test GET social-media-rewards")]
    public async void TestGet()
    {
        try
        {
            ApiResult<System.Collections.Generic.List<Selvoro.Model.SocialMediaReward.SocialMediaRewardItem>> result =
                await _api.GetSocialMediaRewardsAsync();

            LogList("GET", result);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestGet social-media-rewards failed: {ex}");
        }
    }

    [ContextMenu("Test POST claim")]
    public async void TestClaim()
    {
        try
        {
            // Sends the inspector's claimId as it is, with no check for zero or negative values.
            ApiResult<System.Collections.Generic.List<Selvoro.Model.SocialMediaReward.SocialMediaRewardItem>> result =
                await _api.ClaimSocialMediaRewardAsync(claimId);

            LogList("CLAIM", result);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"TestClaim social-media-rewards failed: {ex}");
        }
    }

    private static void LogList(
        string label,
        ApiResult<System.Collections.Generic.List<Selvoro.Model.SocialMediaReward.SocialMediaRewardItem>> result)
    {
        // When the error body cannot be parsed, errorId and title are null, and ToFa returns its
        // generic connection message unless HttpStatus is 401.
        if (!result.IsSuccess)
        {
            int? errorId = SocialMediaRewardErrorParser.GetErrorId(result);
            string title = SocialMediaRewardErrorParser.GetErrorTitle(result);
            string fa = SocialMediaRewardErrorParser.ToFa(result);

            var sb = new System.Text.StringBuilder();
            sb.Append($"[SocialMediaReward] {label} failed: " +
                                 $"kind={result.ErrorKind}, " +
                                 $"http={result.HttpStatus}, ");
            sb.Append($"errorId={errorId}, title={title}, fa={fa}, error={result.Error}");
            SelvoroLog.Warning(sb.ToString());
            return;
        }

        System.Collections.Generic.List<SocialMediaRewardItem> items = result.Value;
        // A null list is logged as count=0 and returns before the preview.
        int count = items != null ? items.Count : 0;
        SelvoroLog.Log($"[SocialMediaReward] {label} ok: count={count}");

        if (items == null)
        {
            return;
        }

        // Logs at most the first ten entries, so with 25 items only indices 0 to 9 appear. Null
        // entries are skipped but keep their index.
        int preview = Mathf.Min(10, count);
        for (int i = 0; i < preview; i++)
        {
            SocialMediaRewardItem item = items[i];
            if (item == null)
            {
                continue;
            }

            SelvoroLog.Log($"  [{i}] id={item.id} name={item.name} claimed={item.claimed} " +
                        $"unit={item.mainUnitId} amount={item.rewardAmount} order={item.order} " +
                        $"link={item.link} claimedDate={item.claimedDate}");
        }
    }
}
