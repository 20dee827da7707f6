/*
 * Lets a developer trigger gallery fetch, purchase and equip calls on ProfilePicturesApi from the
 * component's context menu during play mode, and read the outcome as console logs. Awake builds
 * the API client once, from the Inspector-assigned manager or the singleton. Each test method
 * awaits one call and hands failures to LogFailure, which adds ids and messages from
 * ProfilePicturesErrorParser. Every test method is async void, so each one catches all exceptions
 * itself and logs them rather than letting them escape.
 */
using Selvoro.Model.Profile;
using UnityEngine;

/// <summary>
/// MonoBehaviour-only helper for quickly exercising the profile pictures API in a scene.
///
/// Usage:
///  1. Add this script to any GameObject in the scene.
///  2. Right-click the component header to show the Context Menu entries.
///  3. Run the methods and inspect the Unity Console for structured logs.
/// </summary>
public class ProfilePicturesApiTester : MonoBehaviour
{
    /// <summary>
    /// Optional; when left unassigned in the Inspector, Awake falls back to the SelvoroManager
    /// singleton.
    /// </summary>
    [SerializeField] private SelvoroManager selvoroManager;

    /// <summary>
    /// TestEquip reads profilePictureId and TestPurchase reads contentShopItemId; edit them in the
    /// Inspector between runs to target other records.
    /// </summary>
    [Header("Test inputs")]
    [SerializeField] private int profilePictureId = 1;
    [SerializeField] private int contentShopItemId = 40;

    private ProfilePicturesApi _api;

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        _api = new ProfilePicturesApi(selvoroManager);
    }

    /// <summary>
    /// Relies on the _api created in Awake, so the context menu entries only work after the
    /// component has awoken in play mode.
    /// </summary>
    [ContextMenu("Test GET profile-pictures")]
    public async void TestGet()
    {
        try
        {
            var result = await _api.GetGalleryAsync();
            LogList("GET", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error($"TestGet profile-pictures failed: {e}");
        }
    }

    [ContextMenu("Test POST content purchase")]
    public async void TestPurchase()
    {
        try
        {
            var result = await _api.PurchaseAsync(contentShopItemId);
            // A failure that does not throw comes back inside the result, so it is logged as a
            // warning and the success log is skipped.
            if (!result.IsSuccess)
            {
                LogFailure("PURCHASE", result);
                return;
            }

            var tx = result.Value;
            // Null-conditional access prints empty fields when the call succeeded but returned no
            // transaction body.
            SelvoroLog.Log($"[ProfilePictures] PURCHASE ok: transactionId={tx?.transactionId} " +
                      $"shopId={tx?.contentShopItemId} price={tx?.finalPrice} " +
                      $"unit={tx?.payMainUnitId} state={tx?.state}");
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error($"TestPurchase profile-pictures failed: {e}");
        }
    }

    [ContextMenu("Test PUT equip profilePictureId")]
    public async void TestEquip()
    {
        try
        {
            var result = await _api.EquipAsync(profilePictureId);
            if (!result.IsSuccess)
            {
                LogFailure("EQUIP", result);
                return;
            }

            SelvoroLog.Log($"[ProfilePictures] EQUIP ok: profilePictureId={profilePictureId}");
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error($"TestEquip profile-pictures failed: {e}");
        }
    }


    private static void LogList(string label, ApiResult<System.Collections.Generic.List<ProfilePictureItem>> result)
    {
        if (!result.IsSuccess)
        {
            LogFailure(label, result);
            return;
        }

        var list = result.Value;
        // A successful but null list is reported as count=0, and the method then returns before
        // the item loop.
        var count = list != null ? list.Count : 0;
        SelvoroLog.Log($"[ProfilePictures] {label} ok: count={count}");

        if (list == null)
        {
            return;
        }

        // Log up to first 12 items
        var max = count < 12 ? count : 12;
        // Null entries are skipped but keep their index, so printed indices match list positions;
        // with 30 items only indices 0 to 11 are visited.
        for (var i = 0; i < max; i++)
        {
            var item = list[i];
            if (item == null)
            {
                continue;
            }

            SelvoroLog.Log($"  [{i}] id={item.id} name={item.name} owned={item.owned} inMarket={item.inMarket} " +
                      $"shopId={item.contentShopItemId} unit={item.mainUnitId} price={item.basePrice} " +
                      $"order={item.displayOrder} url={item.imageUrl}");
        }
    }

    private static void LogFailure<T>(string label, ApiResult<T> result)
    {
        // Each helper parses the error envelope separately; id and title are null when the error
        // has no parseable envelope, while the FA text falls back to a connection message, or a
        // session message for HTTP 401.
        var errorId = ProfilePicturesErrorParser.GetErrorId(result);
        var title = ProfilePicturesErrorParser.GetErrorTitle(result);
        var messageFa = ProfilePicturesErrorParser.ToFa(result);

        var message = new System.Text.StringBuilder();
        message.Append($"[ProfilePictures] {label} failed: kind={result.ErrorKind}, http={result.HttpStatus}, ");
        message.Append($"errorId={errorId}, title={title}, fa={messageFa}, error={result.Error}");

        SelvoroLog.Warning(message.ToString());
    }
}
