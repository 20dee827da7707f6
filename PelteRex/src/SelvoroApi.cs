/*
 * Client for the market, chest, lottery, spinner, video-ad and bug-report endpoints, built on
 * WebApiBase's request helpers. Many getters do not call an endpoint of their own: they fetch a
 * whole config object (chest, market, spinner, video-ad or report) and return one list from it, so
 * each call repeats the full config request and gives null when the config comes back null.
 * Methods returning ApiResult keep the failure details, while the plain Get and Post variants
 * return only the value. Main-unit purchases go through an init call and then a verify call, and
 * the legacy transaction helpers route into verify or content purchase.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Selvoro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class SelvoroApi : WebApiBase
{
    public SelvoroApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    [Serializable]
    public class TimeUtcNow
    {
        /// <summary>
        /// Filled from the utc-now response body; GetUtcNow returns only this value.
        /// </summary>
        public DateTime UtcNow;
    }

    public async Task<DateTime?> GetUtcNow()
    {
        // The null-conditional makes the result null when the request yields no body, so callers
        // must handle a missing time.
        return (await Get<TimeUtcNow>("/api/v2/tools/utc-now", false))?.UtcNow;
    }

    [Serializable]
    public class ReportConfig
    {
        public List<ReportBugCategory> BugCategories;
    }
    
    [Serializable]
    public class ChestConfig
    {
        public List<Chest> Chests;
        public List<ChestDetail> ChestDetails;
        public List<ChestDetailsWeight> ChestDetailsWeights;
        public List<ChestGame> ChestGames;
    }
    
    [Serializable]
    public class MarketConfig
    {
        public List<MainUnit> MainUnits;
        public List<MainUnitShopItem> ShopItems;
        public List<MarketPlatform> Platforms;
        public List<UserInviteReward> InviteRewards;
        public List<GameContent> GameContents;
        public List<ContentShopItem> ContentItems;
        
        public List<ShopItemRewardV2Dto> Rewards;
        public List<MarketProductMappingV2Dto> ProductMappings;
        public List<ShopDiscountV2Dto> ActiveDiscounts;
    }
    
    [Serializable]
    public class SpinnerConfig
    {
        public List<LuckySpinner> Spinners;
        public List<LuckySpinnerDetail> Details;
    }
    
    [Serializable]
    public class VideoAdConfigResponse
    {
        public List<VideoAd> VideoAds;
        public List<VideoAdsDetail> Details;
    }

    /// <summary>
    /// The wallet path is the caller-scoped "me" route, so the result depends on who is signed in.
    /// </summary>
    public Task<List<UserMainUnit>> GetUserMainUnits(int userId = 0)
    {
        return GetOffThread<List<UserMainUnit>>("/api/v2/market/me/wallet");
    }
    public Task<List<GameContent>> GetGameContent()
    {
        // The /api/Market endpoints are called with POST and an empty object body even when they
        // only read data.
        return Post<List<GameContent>>("/api/Market/GetGameContent", new { });
    }

    public Task<List<TransactionDailyMainUnit>> GetTransactionDailyMainUnit()
    {
        return Post<List<TransactionDailyMainUnit>>("/api/Market/GetTransactionDailyMainUnit", new { });
    }

    public async Task<bool> AddTransactionDailyMainUnit(TransactionDailyMainUnit data)
    {
        // Success is judged by IsSuccess alone; the response body is read as object and dropped.
        var response = await PostAsync<object>("/api/Market/AddTransactionDailyMainUnit", data);
        return response.IsSuccess;
    }
    public async Task<List<ChestDetailsWeight>> GetChestDetailsWeight()
    {
        // Requests the whole chest config just to return one list; Chests, ChestDetails and
        // ChestGames do the same, so reading several lists costs one request each.
        return (await GetChestConfig())?.ChestDetailsWeights;
    }

    public Task<List<MainUnit>> GetMainUnit()
    {
        return Post<List<MainUnit>>("/api/Market/GetMainUnit", new { });
    }

    public Task<List<UserGameContent>> GetUserGameContent()
    {
        return Post<List<UserGameContent>>("/api/Market/GetUserGameContent", new { });
    }

    public async Task<List<Chest>> GetChest()
    {
        return (await GetChestConfig())?.Chests;
    }

    public async Task<List<ChestDetail>> GetChestDetails()
    {
        return (await GetChestConfig())?.ChestDetails;
    }

    public async Task<bool> AddUserWinReward(UserWinReward reward)
    {
        var response = await PostAsync<object>("/api/Market/AddUserWinReward", reward);
        return response.IsSuccess;
    }
    
    public async Task<List<ChestGame>> GetChestGame()
    {
        return (await GetChestConfig())?.ChestGames;
    }

    /// <summary>Backend-authoritative purchase, Step 1: creates the order for the
    /// given shop item on the backend.</summary>
    public Task<ApiResult<MainPurchaseInitResponse>> InitMainPurchaseAsync(
        int mainShopItemId, int marketPlatformId, string orderId = null, string offerCode = null)
    {
        // orderId and offerCode default to null and are copied into the request unchanged when the
        // caller leaves them out.
        return PostAsync<MainPurchaseInitResponse>("/api/v2/market/main/purchase/init",
            new MainPurchaseInitRequest
            {
                mainShopItemId = mainShopItemId,
                marketPlatformId = marketPlatformId,
                orderId = orderId,
                offerCode = offerCode
            });
    }

    /// <summary>Backend-authoritative purchase, Step 2: asks the backend to verify
    /// the purchase token.</summary>
    public Task<ApiResult<MainPurchaseVerifyResponse>> VerifyMainPurchaseAsync(
        string purchaseToken, long? transactionId = null, string orderId = null)
    {
        // The verify body always carries the token, plus whichever of transactionId and orderId
        // the caller supplies; both default to null.
        return PostAsync<MainPurchaseVerifyResponse>("/api/v2/market/main/purchase/verify",
            new MainPurchaseVerifyRequest
            {
                purchaseToken = purchaseToken,
                transactionId = transactionId,
                orderId = orderId
            });
    }

    /// <summary>V2 content purchase.</summary>
    public Task<ApiResult<ContentPurchaseResponse>> PurchaseContentAsync(int contentShopItemId, string offerCode = null)
    {
        return PostAsync<ContentPurchaseResponse>("/api/v2/market/content/purchase",
            new ContentPurchaseRequest
            {
                contentShopItemId = contentShopItemId,
                offerCode = offerCode
            });
    }

    /// <summary>Validates an offer code.</summary>
    public Task<ApiResult<OfferCodeValidateResponse>> ValidateOfferCodeAsync(string code, byte shopScope, int shopItemId)
    {
        return PostAsync<OfferCodeValidateResponse>("/api/v2/market/offer-code/validate",
            new OfferCodeValidateRequest
            {
                code = code,
                shopScope = shopScope,
                shopItemId = shopItemId
            });
    }

    /// <summary>Current user's V2 entitlements.</summary>
    public Task<ApiResult<List<UserEntitlementV2Dto>>> GetMyEntitlementsAsync()
    {
        return GetAsync<List<UserEntitlementV2Dto>>("/api/v2/market/me/entitlement");
    }

    /// <summary>Current user's V2 packages.</summary>
    public Task<ApiResult<List<UserPackageV2Dto>>> GetMyPackagesAsync()
    {
        return GetAsync<List<UserPackageV2Dto>>("/api/v2/market/me/package");
    }

    /// <summary>Legacy local-only grant helper. Disabled in V2: grants go through
    /// the verified purchase flow, never a client-authored transaction row.</summary>
    [Obsolete("Use InitMainPurchaseAsync + VerifyMainPurchaseAsync.")]
    public Task<bool> AddTransactionMainUnitShopItem(TransactionMainUnitShopItem item)
    {
        // Completes at once with false and sends no request, so any remaining caller sees a failed
        // grant.
        return Task.FromResult(false);
    }

    /// <summary>Post-purchase refresh helper: if the gathered transaction item
    /// already carries a purchase token, ask the backend to verify it
    /// and report whether the purchase is in the verified state. Never fabricates
    /// a transaction row client-side.</summary>
    public async Task<bool> UpdateTransactionMainUnitShopItem(TransactionMainUnitShopItem item)
    {
        // A null item or an empty token short-circuits to false before any network call.
        if (item == null || string.IsNullOrEmpty(item.PurchaseToken))
        {
            return false;
        }

        // Only the token and the order id are forwarded; transactionId stays null.
        var response = await VerifyMainPurchaseAsync(item.PurchaseToken, orderId: item.OrderId);
        // True only when the call succeeded, a body came back and its state equals 2; any other
        // state, a failed call or an empty body gives false.
        return response.IsSuccess && response.Value != null
            && response.Value.state == 2;
    }

    public async Task<List<ContentShopItem>> GetContentShopItem()
    {
        // ContentItems comes from the mapped V2 market config, not from a dedicated endpoint.
        return (await GetMarketConfig())?.ContentItems;
    }

    public Task<List<TransactionContentItem>> GetTransactionContentItem()
    {
        return Post<List<TransactionContentItem>>("/api/Market/GetTransactionContentItem", new { });
    }

    public async Task<bool> AddTransactionContentItem(TransactionContentItem item)
    {
        // IdShopContentItem is nullable; without it there is no item to buy, so false is returned
        // and nothing is sent.
        if (item == null || item.IdShopContentItem == null)
        {
            return false;
        }

        // Turns the legacy transaction into a V2 content purchase using only the shop item id,
        // with no offer code.
        var response = await PurchaseContentAsync(item.IdShopContentItem.Value);
        return response.IsSuccess;
    }

    public async Task<List<MarketPlatform>> GetMarketPlatform()
    {
        return (await GetMarketConfig())?.Platforms;
    }

    public Task<List<LotteryModel>> GetLotteryAll()
    {
        return Get<List<LotteryModel>>(ApiRoutes.LotteryGetAll(), false);
    }

    /// <summary>
    /// Gets detailed lottery information.
    /// </summary>
    public async Task<List<LotteryModel>> GetLotteryDetailed()
    {
        // Uses the typed GetAsync so a failure keeps its kind, HTTP status, error code and trace
        // id for the warning below.
        var result = await GetAsync<List<LotteryModel>>(ApiRoutes.LotteryGetDetailed(), true, 5, default(CancellationToken), null, true);
        if (!result.IsSuccess)
        {
            SelvoroLog.Warning(
                $"[SelvoroApi] GET {ApiRoutes.LotteryGetDetailed()} failed: " +
                $"kind={result.ErrorKind}, status={result.HttpStatus}, " +
                $"code={result.ErrorCode}, traceId={result.TraceId ?? "none"}");
            // A failure returns null here, and an empty success below also returns null, so only
            // the log tells the two apart.
            return null;
        }

        if (result.Value == null)
        {
            // A successful-but-empty response is logged, not treated as a failure.
            SelvoroLog.Warning(
                $"[SelvoroApi] GET {ApiRoutes.LotteryGetDetailed()} returned a null payload " +
                $"with HTTP {result.HttpStatus}");
        }

        return result.Value;
    }

    /// <summary>
    /// Gets a lottery by ID.
    /// </summary>
    public async Task<List<LotteryModel>> GetLotteryById(int lotteryId)
    {
        // The by-id route yields a single lottery; it is wrapped in a one-element list to match
        // the other lottery getters, and a null result stays null.
        var result = await Get<LotteryModel>(ApiRoutes.LotteryGetById(lotteryId));
        if (result == null) return null;
        return new List<LotteryModel> { result };
    }
    
    /// <summary>
    /// Gets the tickets of a lottery.
    /// </summary>
    public Task<List<LotteryModel>> GetLotteryTickets(int lotteryId)
    {
        return Get<List<LotteryModel>>(ApiRoutes.LotteryGetTickets(lotteryId));
    }

    /// <summary>
    /// Gets the leaderboard of a lottery.
    /// </summary>
    public Task<LotteryLeaderboardResponse> GetLotteryLeaderboard(int lotteryId)
    {
        return Get<LotteryLeaderboardResponse>(ApiRoutes.LotteryGetLeaderboard(lotteryId));
    }

    /// <summary>
    /// Gets the lottery winner history.
    /// </summary>
    public Task<List<LotteryHistoryDto>> GetLotteryWinner()
    {
        return Get<List<LotteryHistoryDto>>(ApiRoutes.LotteryGetWinner());
    }

    public Task<UserLuckySpinner> AddUserLuckySpinner(UserLuckySpinner spinner)
    {
        // A null spinner sends luckySpinnerId 0 and a null details id instead of throwing; the
        // response is read back as UserLuckySpinner.
        return Post<UserLuckySpinner>("/api/v2/spinner/claim", new SpinnerClaimV2Request
        {
            luckySpinnerId = spinner?.LuckySpinnerId ?? 0,
            luckySpinnerDetailsId = spinner?.LuckySpinnerDetailsId
        });
    }

    public async Task<List<LuckySpinner>> GetLuckySpinner()
    {
        return (await GetSpinnerConfig())?.Spinners;
    }

    public async Task<List<LuckySpinnerDetail>> GetLuckySpinnerDetail()
    {
        return (await GetSpinnerConfig())?.Details;
    }

    public async Task<List<VideoAd>> GetVideoAd()
    {
        return (await GetVideoAdConfig())?.VideoAds;
    }

    public async Task<List<VideoAdsDetail>> GetVideoAdsDetail()
    {
        return (await GetVideoAdConfig())?.Details;
    }

    public Task<UserVideoAd> AddUserVideoAd(UserVideoAd ad)
    {
        // When ad is null, both ids are sent as 0.
        return Post<UserVideoAd>("/api/v2/video-ad/claim", new VideoAdClaimV2Request
        {
            videoAdsId = ad?.VideoAdsId ?? 0,
            videoAdsDetailsId = ad?.VideoAdsDetailsId ?? 0
        });
    }

    public async Task<bool> AddReportBug(ReportBug reportBug)
    {
        // A null report returns false without a request.
        if (reportBug == null)
        {
            return false;
        }

        // Copies the ReportBug fields into the V2 submit body one by one, so a field added to
        // ReportBug is not sent unless it is also mapped here.
        var body = new BugReportSubmitV2Request
        {
            categoryId = reportBug.IdReportBugCategory,
            body = reportBug.Body,
            roomId = reportBug.IdRoom,
            presentId = reportBug.IdPresent,
            extraData = reportBug.ExtraData,
            stateIn = reportBug.StateIn,
            bundleVersionCode = reportBug.BundleVersionCode
        };

        // Only the success flag matters; the response body is discarded.
        var response = await PostAsync<object>("/api/v2/bug-reports", body);
        return response.IsSuccess;
    }

    public async Task<List<ReportBugCategory>> GetReportBugCategory()
    {
        // Requests the whole report config to return its category list.
        return (await GetReportConfig())?.BugCategories;
    }

    public Task<ReportConfig> GetReportConfig()
    {
        return GetOffThread<ReportConfig>("/api/v2/bug-reports/config", false);
    }
    
    public Task<ChestConfig> GetChestConfig()
    {
        return GetOffThread<ChestConfig>("/api/v2/chest/config", false);
    }

    public async Task<MarketConfig> GetMarketConfig()
    {
        // Unlike the other config getters, this one reads the V2 market response and converts it
        // with MarketV2CatalogMapper, so MarketConfig is a mapped view rather than the raw JSON; a
        // null response returns null and skips the mapper.
        var response = await GetOffThread<MarketV2ConfigResponse>("/api/v2/market/config");
        return response == null ? null : MarketV2CatalogMapper.ToMarketConfig(response);
    }

    public Task<SpinnerConfig> GetSpinnerConfig()
    {
        return GetOffThread<SpinnerConfig>("/api/v2/spinner/config", false);
    }

    public Task<VideoAdConfigResponse> GetVideoAdConfig()
    {
        return GetOffThread<VideoAdConfigResponse>("/api/v2/video-ad/config", false);
    }
}
