using System.Threading.Tasks;
using PelteRex.Domain.StoreCore;

/// <summary>
/// Pure wrapper over the store service. No UI, no side-effect dialogs.
/// </summary>
public class PurchaseManager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Every member goes straight to StoreManager.Instance, so that singleton must exist before any
    /// call.
    /// </summary>
    public bool isInitialized => StoreManager.Instance.IsInitialized;

    public Task<StoreOperationResult<bool>> Initialize() => StoreManager.Instance.InitializeAsync();

    /// <summary>
    /// The user and session ids are optional and passed through unchanged.
    /// </summary>
    public Task<PurchaseResult> Purchase(string unifiedProductId, string userId = null, string sessionId = null) =>
        StoreManager.Instance.PurchaseAsync(unifiedProductId, userId, sessionId);
}
