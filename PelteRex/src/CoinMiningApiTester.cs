/*
 * Fires the coin-mining GET and claim requests on demand from the component's context menu in the
 * Unity editor and writes each outcome to the log. Awake must run first: it builds the API client
 * from the serialized manager, or from the scene singleton when that field is empty, and both test
 * methods then pass their result to LogResult.
 */
using System;
using Selvoro.Model.CoinMining;
using UnityEngine;

public class CoinMiningApiTester : MonoBehaviour
{
    [SerializeField]
    private SelvoroManager selvoroManager;

    private CoinMiningApi _api;

    #region  Unity

    private void Awake()
    {
        // An unassigned Inspector field falls back to the singleton, whose getter may search the
        // loaded scenes for it.
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        _api = new CoinMiningApi(selvoroManager);
    }

    #endregion

    #region  Unity Methods

    [ContextMenu("Test GET CoinMining")]
    public async void TestGetCoinMining()
    {
        // Nothing can await an async void method, so exceptions are caught and logged here instead
        // of escaping.
        try
        {
            var result = await _api.GetCoinMiningAsync();
            LogResult("GET", result);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("TestGetCoinMining failed: " + ex, null);
        }
    }

    [ContextMenu("Test POST Claim")]
    public async void TestClaimCoinMining()
    {
        try
        {
            var result = await _api.ClaimCoinMiningAsync();
            LogResult("CLAIM", result);
        }
        catch (Exception ex)
        {
            SelvoroLog.Error("TestClaimCoinMining failed: " + ex, null);
        }
    }

    #endregion

    #region  Methods

    private static void LogResult(string label, ApiResult<CoinMiningState> result)
    {
        // On failure the parsed errorId and title are null when the body holds no parseable error
        // response, and the method stops before reading Value.
        if (!result.IsSuccess)
        {
            var errorId = CoinMiningErrorParser.GetErrorId(result);
            var errorTitle = CoinMiningErrorParser.GetErrorTitle(result);

            SelvoroLog.Warning(
                $"[CoinMining] {label} failed: kind={result.ErrorKind}, " +
                $"http={result.HttpStatus}, errorId={errorId}, title={errorTitle}, error={result.Error}",null
            );
            return;
        }

        var state = result.Value;
        if (state == null)
        {
            SelvoroLog.Warning("[CoinMining] " + label + " success but state is null.", null);
            return;
        }

        SelvoroLog.Log(
            $"[CoinMining] {label} ok: currentCoins={state.currentCoins}/{state.cap}, " +
            $"canClaim={state.canClaim}, isFull={state.isFull}, " +
            $"rate={state.rateCoinsPerHour}, effectiveRate={state.effectiveRateCoinsPerHour}, " +
            $"boostExtra={state.boostExtraRate}, " +
            $"secondsToNext={state.secondsToNextCoin}, secondsToFull={state.secondsToFull}, " +
            $"serverUtcNow={state.serverUtcNow}",null);

        // Claim details and the boost window are logged only when present, so a plain GET usually
        // prints just the summary line.
        if (state.claimedAmount.HasValue)
        {
            SelvoroLog.Log($"  claimedAmount={state.claimedAmount.Value}",null);
        }

        if (state.HasBoostWindow)
        {
            SelvoroLog.Log("  boost: " + state.boostStartedAt + " → " + state.boostExpiresAt,null);
        }
    }

    #endregion
}
