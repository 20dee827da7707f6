/*
 * Wraps the sticker endpoints: listing packs, categories, recents and favorites, fetching a single
 * pack or sticker, buying a pack, editing favorites, and posting sticker or text messages to
 * conversations and rooms. Each method builds a route through ApiRoutes or a literal path and
 * passes it to the inherited GetAsync, PostAsync, PutAsync or DeleteAsync. It returns that
 * ApiResult task unchanged. Methods that take a required mode first run TryRequireMode, and on a
 * blank mode they return a completed failed result without sending a request. No state is kept
 * between calls.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Sticker;
using Selvoro.Model.Social;

public class StickerApi : WebApiBase
{
    public StickerApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    public Task<ApiResult<List<StickerPackSummary>>> GetPacksAsync(string mode, string? emoji = null, CancellationToken ct = default)
    {
        // A null, empty or whitespace mode stops here, and the failure is wrapped with
        // Task.FromResult so callers still await a task.
        if (!TryRequireMode<List<StickerPackSummary>>(mode, out var fail))
            return Task.FromResult(fail);

        return GetAsync<List<StickerPackSummary>>(ApiRoutes.StickerPacks(mode, emoji), true, ct: ct);
    }

    /// <summary>
    /// Unlike the list methods, mode is optional here and is not validated, so null goes straight
    /// to the route builder.
    /// </summary>
    public Task<ApiResult<StickerPackDetail>> GetPackAsync(int packId, string? mode = null, CancellationToken ct = default)
    {
        return GetAsync<StickerPackDetail>(ApiRoutes.StickerPack(packId, mode), true, ct: ct);
    }

    public Task<ApiResult<StickerPackPurchaseResult>> PurchasePackAsync(
        int packId, long? expectedPrice = null, byte? expectedMainUnitId = null, CancellationToken ct = default)
    {
        // The price check is all-or-nothing: supplying only one of the two, for example
        // expectedPrice 500 with expectedMainUnitId null, fails with a Configuration error and
        // sends nothing.
        if (expectedPrice.HasValue != expectedMainUnitId.HasValue)
        {
            return Task.FromResult(ApiResult<StickerPackPurchaseResult>.Fail(
                ApiErrorKind.Configuration, "expectedPrice and expectedMainUnitId must be sent together"));
        }
        // With neither expectation supplied, the POST goes out with a null body.
        object? body = null;
        if (expectedPrice.HasValue)
        {
            body = new StickerPackPurchaseRequest
            {
                expectedPrice = expectedPrice,
                expectedMainUnitId = expectedMainUnitId
            };
        }
        return PostAsync<StickerPackPurchaseResult>(ApiRoutes.StickerPackPurchase(packId), body, ct: ct);
    }

    public Task<ApiResult<StickerInfo>> GetStickerAsync(int stickerId, CancellationToken ct = default)
    {
        return GetAsync<StickerInfo>(ApiRoutes.StickerById(stickerId), true, ct: ct);
    }

    public Task<ApiResult<List<StickerCategory>>> GetCategoriesAsync(string mode, CancellationToken ct = default)
    {
        if (!TryRequireMode<List<StickerCategory>>(mode, out var fail)) return Task.FromResult(fail);
        return GetAsync<List<StickerCategory>>(ApiRoutes.StickerCategories(mode), true, ct: ct);
    }

    public Task<ApiResult<List<StickerCard>>> GetCategoryStickersAsync(int categoryId, string mode, CancellationToken ct = default)
    {
        if (!TryRequireMode<List<StickerCard>>(mode, out var fail)) return Task.FromResult(fail);
        return GetAsync<List<StickerCard>>(ApiRoutes.StickerCategoryStickers(categoryId, mode), true, ct: ct);
    }

    public Task<ApiResult<List<StickerCard>>> GetRecentsAsync(string mode, CancellationToken ct = default)
    {
        if (!TryRequireMode<List<StickerCard>>(mode, out var fail)) return Task.FromResult(fail);
        return GetAsync<List<StickerCard>>(ApiRoutes.StickerRecents(mode), true, ct: ct);
    }

    public Task<ApiResult<List<StickerCard>>> GetFavoritesAsync(string mode, CancellationToken ct = default)
    {
        if (!TryRequireMode<List<StickerCard>>(mode, out var fail)) return Task.FromResult(fail);
        return GetAsync<List<StickerCard>>(ApiRoutes.StickerFavorites(mode), true, ct: ct);
    }

    public Task<ApiResult<List<StickerCard>>> ReplaceFavoritesAsync(string mode, IReadOnlyList<int> stickerIds, CancellationToken ct = default)
    {
        if (!TryRequireMode<List<StickerCard>>(mode, out var fail))
            return Task.FromResult(fail);

        // The null-forgiving operator holds because TryRequireMode already rejected null. Only
        // this method trims, so "  game " goes into the body as "game", while the other methods
        // pass mode to their routes untrimmed.
        string trimmedMode = mode!.Trim();

        int[] ids;
        // A null or empty list still produces an empty array, so the body always carries
        // stickerIds and never null. Otherwise the ids are copied into a fresh array in the
        // caller's order, duplicates included.
        if (stickerIds is null || stickerIds.Count == 0)
        {
            ids = System.Array.Empty<int>();
        }
        else
        {
            ids = new int[stickerIds.Count];
            for (int i = 0; i < stickerIds.Count; i++)
                ids[i] = stickerIds[i];
        }

        var body = new StickerFavoritesReplaceRequest
        {
            mode = trimmedMode,
            stickerIds = ids
        };

        return PutAsync<List<StickerCard>>("/api/v2/stickers/me/favorites", body, ct: ct);
    }

    public Task<ApiResult<List<StickerCard>>> RemoveFavoriteAsync(int stickerId, string mode, CancellationToken ct = default)
    {
        if (!TryRequireMode<List<StickerCard>>(mode, out var fail))
            return Task.FromResult(fail);

        return DeleteAsync<List<StickerCard>>(ApiRoutes.StickerFavoriteDelete(stickerId, mode), ct: ct);
    }

    /// <summary>
    /// Conversation and room stickers share one request builder and differ only in their route and
    /// in the typeId they pass, 10 here and 11 for rooms.
    /// </summary>
    public Task<ApiResult<MessageDto>> SendConversationStickerAsync(long conversationId, int stickerId, long? replyToMessageId = null, CancellationToken ct = default) =>
        PostAsync<MessageDto>(ApiRoutes.SocialSendMessage(conversationId), StickerSendBody(10, stickerId, replyToMessageId), ct: ct);

    public Task<ApiResult<MessageDto>> SendRoomStickerAsync(long roomId, int stickerId, long? replyToMessageId = null, CancellationToken ct = default) =>
        PostAsync<MessageDto>(ApiRoutes.RoomSendMessage(roomId), StickerSendBody(11, stickerId, replyToMessageId), ct: ct);

    /// <summary>
    /// Room text reuses SendStickerMessageRequest with typeId 1 and a text body, and leaves
    /// stickerId unset.
    /// </summary>
    public Task<ApiResult<MessageDto>> SendRoomTextAsync(long roomId, string body, long? replyToMessageId = null, CancellationToken ct = default) =>
        PostAsync<MessageDto>(ApiRoutes.RoomSendMessage(roomId), new SendStickerMessageRequest { typeId = 1, body = body, replyToMessageId = replyToMessageId }, ct: ct);

    private static SendStickerMessageRequest StickerSendBody(byte typeId, int stickerId, long? replyToMessageId) =>
        new() { typeId = typeId, stickerId = stickerId, replyToMessageId = replyToMessageId };

    /// <summary>
    /// This only checks that mode is not blank: a passing mode is neither trimmed nor compared with
    /// specific values. On success, failure is left as default and must not be read.
    /// </summary>
    private static bool TryRequireMode<T>(string? mode, out ApiResult<T> failure)
    {
        if (!string.IsNullOrWhiteSpace(mode))
        {
            failure = default!;
            return true;
        }

        failure = ApiResult<T>.Fail(ApiErrorKind.Configuration, "mode is required (normal or game)");
        return false;
    }
}
