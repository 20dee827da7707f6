/*
 * Builds the relative URL paths for the game's HTTP API, either as constant strings or as static
 * methods that put ids and query values into a route. Several route groups build on private base
 * constants, several names resolve to the same string, and the Obsolete aliases copy current
 * routes, so an old name and its replacement produce the same path. Free-text query values go
 * through Uri.EscapeDataString, while numeric ids, sizes and cursors are written in their default
 * decimal form. The class only formats strings: it holds no state and sends nothing.
 */
using System;

/// <summary>
/// API route definitions.
/// </summary>
public static class ApiRoutes
{
    // --- Game v2 ---
    public const string GameConfig = "/api/v2/game/config";
    public const string GameLeaderboard = "/api/v2/game/leaderboard";
    /// <summary>
    /// The id becomes the last path segment, e.g. GameLength(3) gives /api/v2/game/length/3.
    /// </summary>
    public static string GameLength(int gameId) => $"/api/v2/game/length/{gameId}";
    public const string RoomsMeCurrent = "/api/v2/rooms/me/current";

    // --- Auth v2 (session/device) ---
    public const string AuthV2Authenticate = "/api/v2/auth/authenticate";
    public const string AuthV2Refresh = "/api/v2/auth/refresh";
    public const string AuthV2OtpSendEmail = "/api/v2/auth/otp/send/email";
    public const string AuthV2OtpVerifyEmail = "/api/v2/auth/otp/verify/email";
    public const string AuthV2OtpSendPhone = "/api/v2/auth/otp/send/phone";
    public const string AuthV2OtpVerifyPhone = "/api/v2/auth/otp/verify/phone";
    public const string AuthV2PasswordChange = "/api/v2/auth/password/change";
    public const string AuthV2LoginEmail = "/api/v2/auth/login/email";
    public const string AuthV2LoginSms = "/api/v2/auth/login/sms";
    public const string AuthV2LoginUser = "/api/v2/auth/login/user";
    /// <summary>
    /// The device id sits before the unmap segment, e.g. 12 gives /api/v2/auth/devices/12/unmap.
    /// </summary>
    public static string AuthV2DeviceUnmap(int deviceId) => $"/api/v2/auth/devices/{deviceId}/unmap";
    public const string AuthV2Devices = "/api/v2/auth/devices";

    // --- Users v2 (profile) ---
    public const string UsersV2Me = "/api/v2/users/me";

    public const string UsersV2MeSettings = "/api/v2/users/me/settings";
    /// <summary>
    /// The user id fills the last segment, so each user gets their own path under /api/v2/users.
    /// </summary>
    public static string UsersV2ById(int userId) => $"/api/v2/users/{userId}";
    public const string UsersV2MeSessions = "/api/v2/users/me/sessions";
    /// <summary>
    /// Unlike the me routes around it, this one takes an explicit user id.
    /// </summary>
    public static string UsersV2GameLevels(int userId) => $"/api/v2/users/{userId}/game-levels";
    public const string UsersV2MeProfilePictures = "/api/v2/users/me/profile-pictures";
    /// <summary>
    /// Builds the lookup path with only the filters that have a value, in the fixed order id,
    /// username, name, e.g. id 5 and username "x y" give
    /// /api/v2/users/lookup?id=5&amp;username=x%20y.
    /// </summary>
    public static string UsersV2Lookup(int? id, string username, string name)
    {
        // Starts from the GetUser path and appends each filter onto it in turn.
        var q = GetUser;
        var first = true;
        // The local function shares q and first with the method, so each call extends the same
        // string.
        void Add(string key, string value)
        {
            // Null or empty values are dropped entirely rather than sent as empty parameters.
            if (string.IsNullOrEmpty(value)) return;
            // The first parameter added opens the query with ? and every later one joins with &.
            q += (first ? "?" : "&");
            first = false;
            q += key + "=" + Uri.EscapeDataString(value);
        }
        // The id is added whenever it has a value, so an id of 0 is still sent.
        if (id.HasValue) Add("id", id.Value.ToString());
        Add("username", username);
        Add("name", name);
        // If no filter has a value, the bare lookup path comes back with no query string.
        return q;
    }
    /// <summary>
    /// This upload route keeps the unversioned /api/User form rather than the v2 users paths.
    /// </summary>
    public const string ProfileImageUpload = "/api/User/ProfileImageUpload";

    // --- Deprecated aliases ---
    [Obsolete("Use GameConfig (GET /api/v2/game/config).")]
    public const string GetAllGame = GameConfig;
    /// <summary>
    /// Each alias in this group is a const equal to a current route string, so it reaches the same
    /// path as its replacement, and Obsolete only flags callers at build time.
    /// </summary>
    [Obsolete("Use GameConfig (GET /api/v2/game/config).")]
    public const string GetRoomConfigDefault = GameConfig;
    [Obsolete("Use GameConfig (GET /api/v2/game/config).")]
    public const string GetQuickMatchConfig = GameConfig;
    [Obsolete("Use UsersV2Lookup.")]
    public const string GetUser = "/api/v2/users/lookup";
    public static string UpdateUserSetting(int userId) => UsersV2MeSettings;
    public const string GetBot = "/api/v2/bots";
    [Obsolete("Use UsersV2Me.")]
    public const string UpdateUser = UsersV2Me;
    [Obsolete("Use TokenApi bind OTP v2.")]
    public const string UpdatePhoneNumber = AuthV2OtpSendPhone;
    [Obsolete("Use TokenApi bind OTP v2.")]
    public const string UpdateEmail = AuthV2OtpSendEmail;
    [Obsolete("Use UsersV2MeSessions.")]
    public const string AddSession = UsersV2MeSessions;
    [Obsolete("Use UsersV2GameLevels(userId).")]
    public const string UserGameLevels = UsersV2Me;
    [Obsolete("Use TokenApi switch-login OTP.")]
    public const string GetOtp = AuthV2LoginEmail;
    [Obsolete("Use AuthV2Authenticate.")]
    public const string Authenticate = AuthV2Authenticate;
    [Obsolete("Use AuthV2Refresh.")]
    public const string RefreshToken = AuthV2Refresh;
    /// <summary>Deprecated — use <see cref="MarketWallet"/> (JWT identity only).</summary>
    [Obsolete("Use MarketWallet. JWT identity only.")]
    public static string GetUserMainUnits(int userId) => MarketWallet;

    // --- Market v2 (main units, content, purchases) ---
    public const string MarketConfig = "/api/v2/market/config";
    /// <summary>
    /// The deprecated GetUserMainUnits resolves here for any user id, since this path carries no
    /// user segment.
    /// </summary>
    public const string MarketWallet = "/api/v2/market/me/wallet";
    public const string MarketEntitlement = "/api/v2/market/me/entitlement";
    public const string MarketPackage = "/api/v2/market/me/package";
    /// <summary>
    /// The Obsolete aliases AddTransactionMainUnitShopItem and UpdateTransactionMainUnitShopItem
    /// resolve to these purchase init and verify strings.
    /// </summary>
    public const string MarketMainPurchaseInit = "/api/v2/market/main/purchase/init";
    public const string MarketMainPurchaseVerify = "/api/v2/market/main/purchase/verify";
    public const string MarketContentPurchase = "/api/v2/market/content/purchase";
    public const string MarketOfferCodeValidate = "/api/v2/market/offer-code/validate";
    // --- Legacy Market (un-versioned) ---
    public const string GetMainUnit = "/api/Market/GetMainUnit";
    /// <summary>
    /// The legacy routes use PascalCase action names under /api/Market and carry no version
    /// segment.
    /// </summary>
    public const string GetGameContent = "/api/Market/GetGameContent";
    public const string GetMarketPlatform = "/api/Market/GetMarketPlatform";
    public const string GetUserGameContent = "/api/Market/GetUserGameContent";
    public const string GetTransactionDailyMainUnit = "/api/Market/GetTransactionDailyMainUnit";
    public const string AddTransactionDailyMainUnit = "/api/Market/AddTransactionDailyMainUnit";
    public const string AddUserWinReward = "/api/Market/AddUserWinReward";
    /// <summary>
    /// These two Obsolete names sit among the legacy routes but hold v2 strings, so they reach the
    /// v2 purchase endpoints.
    /// </summary>
    [Obsolete("Use MarketMainPurchaseInit.")]
    public const string AddTransactionMainUnitShopItem = MarketMainPurchaseInit;
    [Obsolete("Use MarketMainPurchaseVerify.")]
    public const string UpdateTransactionMainUnitShopItem = MarketMainPurchaseVerify;
    public const string GetContentShopItem = "/api/Market/GetContentShopItem";
    public const string GetTransactionContentItem = "/api/Market/GetTransactionContentItem";
    [Obsolete("Use MarketContentPurchase.")]
    public const string AddTransactionContentItem = MarketContentPurchase;

    // --- Chest v2 ---
    public const string ChestConfig = "/api/v2/chest/config";

    // --- Chest (/api/Market/*) ---
    public const string GetChest = "/api/Market/GetChest";
    /// <summary>
    /// The chest routes live under the legacy /api/Market prefix, unlike ChestConfig above.
    /// </summary>
    public const string GetChestDetails = "/api/Market/GetChestDetails";
    public const string GetChestDetailsWeight = "/api/Market/GetChestDetailsWeight";
    public const string GetChestGame = "/api/Market/GetChestGame";

    // --- Video Ad (rewarded ads) v2 ---
    public const string VideoAdConfig = "/api/v2/video-ad/config";

    // --- Video Ad (/api/Market/*) ---
    public const string GetVideoAd = "/api/Market/getVideoAd";
    public const string GetVideoAdsDetail = "/api/Market/getVideoAdsDetail";
    /// <summary>
    /// Despite its section, this constant holds the v2 video-ad claim path, not an /api/Market one.
    /// </summary>
    public const string AddUserVideoAd = "/api/v2/video-ad/claim";

    // --- Spinner v2 ---
    public const string SpinnerConfig = "/api/v2/spinner/config";

    // --- Spinner (/api/Market/*) ---
    public const string GetLuckySpinner = "/api/Market/getLuckySpinner";
    public const string GetLuckySpinnerDetail = "/api/Market/getLuckySpinnerDetail";
    /// <summary>
    /// As with the video-ad claim, the spinner claim points at a v2 path under /api/v2/spinner.
    /// </summary>
    public const string AddUserLuckySpinner = "/api/v2/spinner/claim";

    // --- Bug reports v2 ---
    public const string ReportConfig = "/api/v2/bug-reports/config";
    public const string AddReportBug = "/api/v2/bug-reports";
    /// <summary>
    /// This holds the same string as AddReportBug, so only how a caller uses it tells the two
    /// apart.
    /// </summary>
    public const string GetReportBug = "/api/v2/bug-reports";
    /// <summary>
    /// This alias equals ReportConfig, so old category lookups read the v2 bug-report config.
    /// </summary>
    [Obsolete("Use ReportConfig.")]
    public const string GetReportBugCategory = ReportConfig;

    // --- Support Ticket (/api/Ticket/*) ---
    public const string GetAllTicketCategory = "/api/Ticket/GetAllCategoryTicket";
    public const string CreateTicketMessage = "/api/Ticket/PostMessageTicket";
    public const string GetAllTicket = "/api/Ticket/GetMessageTicketAdvanced";
    public const string GetAllTicketReply = "/api/Ticket/GetReplayTicketAdvanced";
    public const string SendTicketReply = "/api/Ticket/PostReplayTicket";
    public const string GetTicketByUserId = "/api/Ticket/GetMessagesTicketAdvanced";

    // --- Lottery v2 ---
    const string LotteryBase = "/api/v2/lottery";
    /// <summary>
    /// Without an access modifier LotteryBase is private, so callers reach the lottery paths only
    /// through these methods, e.g. LotteryGetTickets(4) gives /api/v2/lottery/4/tickets.
    /// </summary>
    public static string LotteryGetAll() => LotteryBase;
    public static string LotteryGetDetailed() => $"{LotteryBase}/detailed";
    public static string LotteryGetById(int id) => $"{LotteryBase}/{id}";
    public static string LotteryGetTickets(int id) => $"{LotteryBase}/{id}/tickets";
    public static string LotteryGetLeaderboard(int id) => $"{LotteryBase}/{id}/leaderboard";
    /// <summary>
    /// The history and winners paths are written out in full but share the same /api/v2/lottery
    /// prefix.
    /// </summary>
    public static string LotteryGetWinner() => "/api/v2/lottery/history";
    public static string LotteryGetWinners() => "/api/v2/lottery/winners";

    // --- Social v2 (DM conversations) ---
    public const string SocialCreateConversation = "/api/v2/conversations";
    /// <summary>
    /// This holds the same string as SocialCreateConversation.
    /// </summary>
    public const string SocialGetConversations = "/api/v2/conversations";
    public static string SocialDeleteConversation(long conversationId) => $"/api/v2/conversations/{conversationId}";
    /// <summary>
    /// Both paging values are always written, unlike the friends lists, e.g. conversation 7 with
    /// before 0 and size 50 gives /api/v2/conversations/7/messages?before=0&amp;size=50.
    /// </summary>
    public static string SocialMessages(long conversationId, long before, int size)
        => $"/api/v2/conversations/{conversationId}/messages?before={before}&size={size}";
    public static string SocialSendMessage(long conversationId) => $"/api/v2/conversations/{conversationId}/messages";
    /// <summary>
    /// Room messages use the rooms path, not the conversations one.
    /// </summary>
    public static string RoomSendMessage(long roomId) => $"/api/v2/rooms/{roomId}/messages";
    /// <summary>
    /// The edit and delete methods below build the same path from the same two ids.
    /// </summary>
    public static string SocialEditMessage(long conversationId, long messageId)
        => $"/api/v2/conversations/{conversationId}/messages/{messageId}";
    public static string SocialDeleteMessage(long conversationId, long messageId)
        => $"/api/v2/conversations/{conversationId}/messages/{messageId}";
    public static string SocialReportMessage(long conversationId, long messageId)
        => $"/api/v2/conversations/{conversationId}/messages/{messageId}/report";
    public static string SocialReadConversation(long conversationId)
        => $"/api/v2/conversations/{conversationId}/read";
    public static string SocialMembers(long conversationId) => $"/api/v2/conversations/{conversationId}/members";
    /// <summary>
    /// The conversation id is a long, but the removed member is an int user id in the last segment.
    /// </summary>
    public static string SocialRemoveMember(long conversationId, int targetUserId)
        => $"/api/v2/conversations/{conversationId}/members/{targetUserId}";

    public const string SocialInstantConversation = "/api/v2/conversations/instant";

    // --- Analytics ---
    public const string AnalyticsPostEvent = "/api/Event";

    // --- InBox v2 ---
    public const string InBoxBase = "/api/v2/inbox";
    /// <summary>
    /// The item id is appended to the public InBoxBase, e.g. 9 gives /api/v2/inbox/9.
    /// </summary>
    public static string GetInboxItem(long id) => $"{InBoxBase}/{id}";

    // --- Notification schedule ---
    public const string NotificationSchedule = "/api/v2/notifications/schedule";
    /// <summary>
    /// This holds the same string as NotificationSchedule.
    /// </summary>
    public const string NotificationScheduleGet = "/api/v2/notifications/schedule";

    // --- Daily calendar v2 ---
    const string DailyCalendarBase = "/api/v2/daily-calendar";
    public static string DailyCalendarGet() => DailyCalendarBase;
    /// <summary>
    /// The claim path is written in full rather than built from DailyCalendarBase, but it equals
    /// the base plus /claim.
    /// </summary>
    public static string DailyCalendarClaim() => "/api/v2/daily-calendar/claim";

    // --- Coin mining v2 ---
    const string CoinMiningBase = "/api/v2/coin-mining";
    public static string CoinMiningGet() => CoinMiningBase;
    /// <summary>
    /// As with the calendar, the claim path equals CoinMiningBase plus /claim.
    /// </summary>
    public static string CoinMiningClaim() => "/api/v2/coin-mining/claim";

    // --- Social media rewards v2 ---
    const string SocialMediaRewardsBase = "/api/v2/social-media-rewards";
    public static string SocialMediaRewardsGet() => SocialMediaRewardsBase;
    /// <summary>
    /// The reward id sits between the base and claim, e.g. 2 gives
    /// /api/v2/social-media-rewards/2/claim.
    /// </summary>
    public static string SocialMediaRewardsClaim(int id) => $"{SocialMediaRewardsBase}/{id}/claim";

    // --- Sticker v2 ---
    const string StickerPacksBase = "/api/v2/sticker-packs";
    const string StickersBase = "/api/v2/stickers";
    const string StickerCategoriesBase = "/api/v2/sticker-categories";

    /// <summary>
    /// The mode parameter is always present, while emoji is added only when it has visible text.
    /// </summary>
    public static string StickerPacks(string mode, string emoji = null)
    {
        // The mode goes through NormalizeMode first, so a null or blank mode still yields ?mode=
        // with an empty value.
        var query = $"{StickerPacksBase}?mode={Uri.EscapeDataString(NormalizeMode(mode))}";
        // A blank emoji is dropped, and a real one is trimmed before escaping.
        if (!string.IsNullOrWhiteSpace(emoji))
        {
            query += $"&emoji={Uri.EscapeDataString(emoji.Trim())}";
        }

        return query;
    }

    /// <summary>
    /// Here mode is optional: a null or blank mode leaves the pack path with no query string at
    /// all.
    /// </summary>
    public static string StickerPack(int packId, string mode = null)
    {
        var query = $"{StickerPacksBase}/{packId}";
        // This trims the mode itself rather than calling NormalizeMode, because a blank mode is
        // left out instead of being sent empty.
        if (!string.IsNullOrWhiteSpace(mode))
        {
            query += $"?mode={Uri.EscapeDataString(mode.Trim())}";
        }

        return query;
    }
    public static string StickerPackPurchase(int packId) => $"{StickerPacksBase}/{packId}/purchase";

    public static string StickerById(int stickerId) => $"{StickersBase}/{stickerId}";
    /// <summary>
    /// The mode is normalized and escaped, e.g. " all " gives /api/v2/stickers/me/recents?mode=all.
    /// </summary>
    public static string StickerRecents(string mode) => $"/api/v2/stickers/me/recents?mode={Uri.EscapeDataString(NormalizeMode(mode))}";
    /// <summary>
    /// The replace route has no query string, while StickerFavorites below adds the mode to the
    /// same path.
    /// </summary>
    public const string StickerFavoritesReplace = "/api/v2/stickers/me/favorites";
    public static string StickerFavorites(string mode) => $"/api/v2/stickers/me/favorites?mode={Uri.EscapeDataString(NormalizeMode(mode))}";
    /// <summary>
    /// Built from StickersBase, this gives the same prefix as the favorites routes with the sticker
    /// id added, e.g. 8 in mode all gives /api/v2/stickers/me/favorites/8?mode=all.
    /// </summary>
    public static string StickerFavoriteDelete(int stickerId, string mode) => $"{StickersBase}/me/favorites/{stickerId}?mode={Uri.EscapeDataString(NormalizeMode(mode))}";

    public static string StickerCategories(string mode) => $"{StickerCategoriesBase}?mode={Uri.EscapeDataString(NormalizeMode(mode))}";

    /// <summary>
    /// The category id goes into the path and the mode into the query, e.g. category 3 in mode all
    /// gives /api/v2/sticker-categories/3/stickers?mode=all.
    /// </summary>
    public static string StickerCategoryStickers(int categoryId, string mode) =>
        $"{StickerCategoriesBase}/{categoryId}/stickers?mode={Uri.EscapeDataString(NormalizeMode(mode))}";

    /// <summary>
    /// Turns null or whitespace into an empty string and trims everything else, so the routes never
    /// escape a null.
    /// </summary>
    static string NormalizeMode(string mode) => string.IsNullOrWhiteSpace(mode) ? string.Empty : mode.Trim();

    // --- Friends v2 (keyset pagination via before cursor) ---
    const string FriendsBase = "/api/v2/friends";
    const string InvitesBase = "/api/v2/invites";
    const string UserReportsBase = "/api/v2/user-reports";

    /// <summary>
    /// Size and favoritesOnly are always sent, while before and search are added only when given,
    /// e.g. no cursor, size 20, favorites only and an empty search give
    /// /api/v2/friends?size=20&amp;favoritesOnly=true.
    /// </summary>
    public static string FriendsList(long? before, int size, bool favoritesOnly, string search)
    {
        // bool.ToString yields True or False, so it is lowercased to send true or false.
        var s = $"{FriendsBase}?size={size}&favoritesOnly={favoritesOnly.ToString().ToLowerInvariant()}";
        // A null cursor leaves before out and asks for the first page; a value is written in
        // decimal.
        if (before.HasValue) s += $"&before={before.Value}";
        // Only null or empty search is skipped, so a whitespace-only search is still escaped and
        // sent.
        if (!string.IsNullOrEmpty(search)) s += $"&search={Uri.EscapeDataString(search)}";
        return s;
    }

    /// <summary>
    /// The incoming, outgoing and blocked lists all take the same optional before cursor and a
    /// required size.
    /// </summary>
    public static string FriendsIncoming(long? before, int size)
    {
        var s = $"{FriendsBase}/requests/incoming?size={size}";
        if (before.HasValue) s += $"&before={before.Value}";
        return s;
    }

    public static string FriendsOutgoing(long? before, int size)
    {
        var s = $"{FriendsBase}/requests/outgoing?size={size}";
        if (before.HasValue) s += $"&before={before.Value}";
        return s;
    }

    public static string FriendsBlocked(long? before, int size)
    {
        var s = $"{FriendsBase}/blocked?size={size}";
        if (before.HasValue) s += $"&before={before.Value}";
        return s;
    }

    public static string FriendsSummary() => $"{FriendsBase}/summary";
    /// <summary>
    /// Unlike FriendsList, the query parameter is always present, since the text is escaped after
    /// null becomes empty.
    /// </summary>
    public static string FriendsSearch(string query, long? before, int size)
    {
        // A null query becomes an empty string, so the route ends in query= rather than failing.
        var escaped = Uri.EscapeDataString(query ?? string.Empty);
        var s = $"{FriendsBase}/search?size={size}&query={escaped}";
        if (before.HasValue) s += $"&before={before.Value}";
        return s;
    }

    public static string FriendsRelationship(int userId) => $"{FriendsBase}/relationship/{userId}";
    public static string FriendsRequests() => $"{FriendsBase}/requests";
    /// <summary>
    /// The respond and cancel methods below build the same path from the request id.
    /// </summary>
    public static string FriendsRespond(long requestId) => $"{FriendsBase}/requests/{requestId}";
    public static string FriendsCancelRequest(long requestId) => $"{FriendsBase}/requests/{requestId}";
    public static string FriendsUnfriend(int friendUserId) => $"{FriendsBase}/{friendUserId}";
    public static string FriendsFavorite(int friendUserId) => $"{FriendsBase}/{friendUserId}/favorite";
    public static string FriendsMute(int friendUserId) => $"{FriendsBase}/{friendUserId}/mute";
    public static string FriendsBlocks() => $"{FriendsBase}/blocks";
    /// <summary>
    /// Unblocking targets the blocks path with the user id, while the blocked list uses /blocked.
    /// </summary>
    public static string FriendsUnblock(int targetUserId) => $"{FriendsBase}/blocks/{targetUserId}";

    // --- Invites v2 ---
    public static string InvitesMe() => $"{InvitesBase}/me";
    /// <summary>
    /// The invite routes append fixed segments to the private InvitesBase, e.g.
    /// /api/v2/invites/history.
    /// </summary>
    public static string InvitesHistory() => $"{InvitesBase}/history";
    public static string InvitesClaim() => $"{InvitesBase}/claim";
    public static string InvitesApply() => $"{InvitesBase}/apply";

    // --- User reports ---
    public static string UserReportsReasons() => $"{UserReportsBase}/reasons";
    /// <summary>
    /// Submitting a report uses the bare UserReportsBase path, with no extra segment.
    /// </summary>
    public static string UserReportsSubmit() => UserReportsBase;

    // --- Utility ---
    public const string CheckConnection = "/api/v2/tools/ping";
    /// <summary>Wall UTC — <c>GET /api/v2/tools/utc-now</c>.</summary>
    public const string GetUtcNow = "/api/v2/tools/utc-now";
    /// <summary>Server now — <c>GET /api/v2/tools/now</c>.</summary>
    public const string GetServerNow = "/api/v2/tools/now";
    /// <summary>
    /// The release route sits under /api/v2 but outside the tools group used by the connection and
    /// time checks.
    /// </summary>
    public const string CheckVersionApk = "/api/v2/release";
}
