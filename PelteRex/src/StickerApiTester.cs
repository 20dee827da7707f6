/*
 * Lets a developer call each sticker endpoint from the component's context menu using the
 * inspector fields as arguments. Each action checks its own inputs first, gets the shared
 * StickerApi from EnsureApi, awaits one call, and hands the ApiResult to a matching Log helper.
 * Every Log helper starts with LogFailure, which logs a failed result as a single warning and
 * stops that helper. Async void actions give their caller nothing to await, so each action catches
 * and logs its own exceptions.
 */
using System.Collections.Generic;
using System.Text;
using Cysharp.Threading.Tasks;
using Selvoro.Model.Sticker;
using UnityEngine;

/// <summary>
/// Inspector smoke tests for sticker HTTP endpoints.
/// Attach to a scene object, assign SelvoroManager, then use component context menu actions.
/// </summary>
public class StickerApiTester : MonoBehaviour
{
    /// <summary>
    /// Passed to the StickerApi constructor only once, on the first EnsureApi call.
    /// </summary>
    [SerializeField] private SelvoroManager selvoroManager;

    [Header("Catalog")]
    [SerializeField] private string mode = "normal";
    /// <summary>
    /// A blank or whitespace-only value is passed to GetPacksAsync as null, not as an empty string.
    /// </summary>
    [SerializeField] private string emoji = "";
    [SerializeField] private int packId = 1;
    /// <summary>
    /// When off, GetPackAsync receives a null mode instead of the mode field.
    /// </summary>
    [SerializeField] private bool filterPackDetailByMode = true;
    /// <summary>
    /// Shared by GET sticker, DELETE favorite and both sticker sends.
    /// </summary>
    [SerializeField] private int stickerId = 1;

    [Header("Purchase")]
    [SerializeField] private bool sendExpectedPrice = true;
    [SerializeField] private long expectedPrice = 100;
    /// <summary>
    /// Cast to byte only after TestPurchase has limited it to 1 or 2, so a value such as 258 can
    /// never be narrowed to a valid-looking 2.
    /// </summary>
    [SerializeField] private int expectedMainUnitId = 1;

    [Header("Favorites")]
    [Tooltip("Empty PUT clears every favorite in this mode. Leave off unless that is the test.")]
    [SerializeField] private bool allowClearFavorites;
    [Tooltip("PUT replaces the entire favorites list for Mode. Max 30 ids, no duplicates.")]
    [SerializeField] private int[] favoriteStickerIds = System.Array.Empty<int>();

    [Header("Send")]
    [SerializeField] private long conversationId;
    /// <summary>
    /// Both room actions need this to be positive before they call the API.
    /// </summary>
    [SerializeField] private long roomId;
    [SerializeField] private string roomText = "hi";
    /// <summary>
    /// Zero or negative means no reply; ReplyOrNull turns it into null.
    /// </summary>
    [SerializeField] private long replyToMessageId;

    /// <summary>
    /// Null until the first EnsureApi call, then reused by every action.
    /// </summary>
    private StickerApi _api;

    private void Awake()
    {
        // Builds the API when play starts, but every action also calls EnsureApi, so none depends
        // on Awake having run.
        EnsureApi();
    }

    /// <summary>
    /// Created lazily so context menu actions still work when Awake has not run, as in edit mode;
    /// falls back to SelvoroManager.Instance when the field is unassigned.
    /// </summary>
    private StickerApi EnsureApi()
    {
        if (_api != null)
            return _api;

        if (selvoroManager == null)
            selvoroManager = SelvoroManager.Instance;

        // The instance is cached after the first call, so a later change to selvoroManager in the
        // inspector has no effect until _api is cleared.
        _api = new StickerApi(selvoroManager);
        return _api;
    }

    [ContextMenu("Test GET sticker packs")]
    public async void TestGetPacks()
    {
        try
        {
            var result = await EnsureApi().GetPacksAsync(mode,
                string.IsNullOrWhiteSpace(emoji) ? null : emoji);
            LogPacks("GET packs", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestGetPacks failed: " + e);
        }
    }

    [ContextMenu("Test GET sticker pack")]
    public async void TestGetPack()
    {
        try
        {
            string packMode = filterPackDetailByMode ? mode : null;
            var result = await EnsureApi().GetPackAsync(packId, packMode);
            LogPack("GET pack", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestGetPack failed: " + e);
        }
    }

    [ContextMenu("Test GET sticker")]
    public async void TestGetSticker()
    {
        try
        {
            var result = await EnsureApi().GetStickerAsync(stickerId);
            LogInfo("GET sticker", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestGetSticker failed: " + e);
        }
    }

    [ContextMenu("Test POST purchase pack")]
    public async void TestPurchase()
    {
        // The unit is checked only when it will be sent; with sendExpectedPrice off, any value is
        // ignored.
        if (sendExpectedPrice && expectedMainUnitId != 1 && expectedMainUnitId != 2)
        {
            SelvoroLog.Warning("[Sticker] expectedMainUnitId must be 1 (coin) or 2 (gem).");
            return;
        }

        try
        {
            // The price and unit are either both sent or both null, never one without the other.
            var result = await EnsureApi().PurchasePackAsync(
                packId,
                sendExpectedPrice ? expectedPrice : (long?)null,
                sendExpectedPrice ? (byte?)expectedMainUnitId : null);
            LogPurchase("PURCHASE", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestPurchase failed: " + e);
        }
    }

    [ContextMenu("Test GET recents")]
    public async void TestGetRecents()
    {
        try
        {
            var result = await EnsureApi().GetRecentsAsync(mode);
            LogCards("GET recents", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestGetRecents failed: " + e);
        }
    }

    [ContextMenu("Test GET favorites")]
    public async void TestGetFavorites()
    {
        try
        {
            var result = await EnsureApi().GetFavoritesAsync(mode);
            LogCards("GET favorites", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestGetFavorites failed: " + e);
        }
    }

    [ContextMenu("Test PUT favorites")]
    public async void TestReplaceFavorites()
    {
        // A null array counts as empty here, so without allowClearFavorites no request is made for
        // either case.
        if ((favoriteStickerIds == null || favoriteStickerIds.Length == 0) && !allowClearFavorites)
        {
            SelvoroLog.Warning("[Sticker] PUT favorites is empty and would clear this mode. Enable allowClearFavorites to send it.");
            return;
        }

        try
        {
            // With allowClearFavorites on, a null array reaches ReplaceFavoritesAsync as null and
            // is not converted to an empty array.
            var result = await EnsureApi().ReplaceFavoritesAsync(mode, favoriteStickerIds);
            LogCards("PUT favorites", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestReplaceFavorites failed: " + e);
        }
    }

    [ContextMenu("Test DELETE favorite")]
    public async void TestRemoveFavorite()
    {
        try
        {
            var result = await EnsureApi().RemoveFavoriteAsync(stickerId, mode);
            LogCards("DELETE favorite", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestRemoveFavorite failed: " + e);
        }
    }

    [ContextMenu("Test POST conversation sticker")]
    public async void TestSendConversationSticker()
    {
        if (conversationId <= 0)
        {
            SelvoroLog.Warning("[Sticker] conversationId is required.");
            return;
        }

        try
        {
            var result = await EnsureApi().SendConversationStickerAsync(
                conversationId, stickerId, ReplyOrNull());
            LogMessage("SEND conversation sticker", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestSendConversationSticker failed: " + e);
        }
    }

    [ContextMenu("Test POST room sticker")]
    public async void TestSendRoomSticker()
    {
        if (roomId <= 0)
        {
            SelvoroLog.Warning("[Sticker] roomId is required.");
            return;
        }

        try
        {
            var result = await EnsureApi().SendRoomStickerAsync(roomId, stickerId, ReplyOrNull());
            LogMessage("SEND room sticker", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestSendRoomSticker failed: " + e);
        }
    }

    [ContextMenu("Test POST room text")]
    public async void TestSendRoomText()
    {
        if (roomId <= 0)
        {
            SelvoroLog.Warning("[Sticker] roomId is required.");
            return;
        }

        try
        {
            var result = await EnsureApi().SendRoomTextAsync(roomId, roomText, ReplyOrNull());
            LogMessage("SEND room text", result);
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error("TestSendRoomText failed: " + e);
        }
    }

    private long? ReplyOrNull()
    {
        // Example: 0 or -5 gives null, and 42 gives 42, so the three send actions share one reply
        // rule.
        return replyToMessageId > 0 ? replyToMessageId : (long?)null;
    }

    // ------------------------------------------------------------------
    // Logging
    // ------------------------------------------------------------------

    private static void LogPacks(string label, ApiResult<List<StickerPackSummary>> result)
    {
        // LogFailure returns false for a failed result after logging it, so the rest of this
        // method runs only on success.
        if (!LogFailure(label, result))
            return;

        var list = result.Value;
        // A null list is logged as count=0, then the method returns before listing rows.
        int count = list?.Count ?? 0;
        SelvoroLog.Log($"[Sticker] {label} ok: count={count}");

        if (list == null)
            return;

        // Lists at most 8 rows: 20 packs log count=20 but only rows [0] to [7].
        int show = Mathf.Min(count, 8);
        for (int i = 0; i < show; i++)
        {
            var p = list[i];
            // Null entries are skipped without renumbering, so each row index still matches its
            // list position.
            if (p == null) continue;
            SelvoroLog.Log(
                $"  [{i}] id={p.id} name={p.name} owned={p.owned} free={p.IsFree} " +
                $"price={p.price} unit={p.mainUnitId} stickers={p.stickerCount} " +
                $"order={p.displayOrder} image={p.imageUrl}");
        }
    }

    private static void LogPack(string label, ApiResult<StickerPackDetail> result)
    {
        if (!LogFailure(label, result))
            return;

        var pack = result.Value;
        // A successful result can still carry a null value, so it is reported as a warning.
        if (pack == null)
        {
            SelvoroLog.Warning("[Sticker] " + label + " success but pack is null.");
            return;
        }

        int count = pack.stickers?.Count ?? 0;
        SelvoroLog.Log(
            $"[Sticker] {label} ok: id={pack.id} name={pack.name} active={pack.active} " +
            $"owned={pack.owned} free={pack.IsFree} price={pack.price} unit={pack.mainUnitId} " +
            $"stickers={count}");

        // LogCardRows returns quietly when the pack has a null sticker list.
        LogCardRows(pack.stickers);
    }

    private static void LogInfo(string label, ApiResult<StickerInfo> result)
    {
        if (!LogFailure(label, result))
            return;

        var info = result.Value;
        if (info == null)
        {
            SelvoroLog.Warning("[Sticker] " + label + " success but sticker is null.");
            return;
        }

        SelvoroLog.Log(
            $"[Sticker] {label} ok: id={info.id} packId={info.stickerPackId} pack={info.packName} " +
            $"usage={info.usage} active={info.active} owned={info.owned} usable={info.usable} " +
            $"image={info.imageUrl}");
    }

    private static void LogPurchase(string label, ApiResult<StickerPackPurchaseResult> result)
    {
        if (!LogFailure(label, result))
            return;

        var body = result.Value;
        if (body == null)
        {
            SelvoroLog.Warning("[Sticker] " + label + " success but body is null.");
            return;
        }

        SelvoroLog.Log(
            $"[Sticker] {label} ok: packId={body.packId} alreadyOwned={body.alreadyOwned} " +
            $"pricePaid={body.pricePaid} unit={body.mainUnitId}. " +
            "Refresh the wallet when alreadyOwned is false.");
    }

    private static void LogCards(string label, ApiResult<List<StickerCard>> result)
    {
        if (!LogFailure(label, result))
            return;

        var list = result.Value;
        int count = list?.Count ?? 0;
        // Unlike the other success lines, this one also includes the HTTP status.
        SelvoroLog.Log($"[Sticker] {label} ok: http={result.HttpStatus} count={count}");
        LogCardRows(list);
    }

    private static void LogCardRows(List<StickerCard> list)
    {
        if (list == null)
            return;

        // Lists at most 12 cards. Pack detail, recents and favorites all share this cap.
        int show = Mathf.Min(list.Count, 12);
        for (int i = 0; i < show; i++)
        {
            var c = list[i];
            if (c == null) continue;
            SelvoroLog.Log(
                $"  [{i}] id={c.id} usable={c.usable} active={c.active} " +
                $"usage={c.usage} order={c.displayOrder} image={c.imageUrl}");
        }
    }

    private static void LogMessage(string label, ApiResult<Selvoro.Model.Social.MessageDto> result)
    {
        if (!LogFailure(label, result))
            return;

        var msg = result.Value;
        if (msg == null)
        {
            SelvoroLog.Warning("[Sticker] " + label + " success but message is null.");
            return;
        }

        var payload = msg.Sticker;
        // A null Sticker payload is printed as sticker=null instead of causing an error, which
        // lets room text results use this same logger.
        string stickerDesc = payload == null
            ? "sticker=null"
            : $"stickerId={payload.stickerId} packId={payload.stickerPackId} v={payload.v} image={payload.imageUrl}";

        SelvoroLog.Log(
            $"[Sticker] {label} ok: id={msg.Id} typeId={msg.TypeId} " +
            $"messageType={msg.MessageType} senderId={msg.SenderId} {stickerDesc}");
    }

    /// <summary>
    /// Shared gate for every logger: returns true for success, or logs one warning with all known
    /// error details and returns false.
    /// </summary>
    private static bool LogFailure<T>(string label, ApiResult<T> result)
    {
        if (result.IsSuccess)
            return true;

        // All three parser calls read the same failed result. Their values appear side by side
        // with the raw Error and TraceId.
        int? errorId = StickerErrorParser.GetErrorId(result);
        string title = StickerErrorParser.GetErrorTitle(result);
        string fa = StickerErrorParser.ToFa(result);

        var sb = new StringBuilder();
        sb.Append($"[Sticker] {label} failed: kind={result.ErrorKind}, http={result.HttpStatus}, ");
        sb.Append($"errorId={errorId}, title={title}, fa={fa}, trace={result.TraceId}, ");
        sb.Append($"error={result.Error}");

        SelvoroLog.Warning(sb.ToString());
        return false;
    }
}
