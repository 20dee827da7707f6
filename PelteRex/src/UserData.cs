/*
 * Holds one user's session and catalog state: the user, the auth token, and many server-sent lists
 * of games, shop, chest, reward and task data. Unity serializes it, and the Space attributes only
 * change how the fields are laid out in the inspector. SetGameResult swaps in a new results list,
 * and CloneForCatalogSave produces a shallow copy with the token removed.
 */
using System;
using System.Collections.Generic;
using Selvoro.Model;
using Selvoro.Model.Notification;
using UnityEngine;
[Serializable]
public class UserData
{
    public User user;
    [Space(10)]
    public Token token;
    [Space(10)]
    public List<Game> ServerGames;
    public List<RoomConfigDefault> roomConfigDefault;
    public List<QuickMatchConfig> quickMatchConfig;
    [Space(10)]
    public List<Bot> serverBot;
    public List<Chest> chest;
    public List<ChestDetail> chestDetail;
    public List<ChestDetailsWeight> chestDetailsWeight;
    public List<ChestGame> chestGame;
    public List<ConsumeContentItem> consumeContentItem;
    public List<ContentShopItem> contentShopItem;
    public List<DailyCalendar> dailyCalendar;
    public List<DailyMainUnit> dailyMainUnit;
    public List<GameContent> gameContent;
    public List<MainUnit> mainUnit;
    public List<MainUnitShopItem> mainUnitShopItem;
    public List<MarketPlatform> marketPlatform;
    public List<ShopContentItem> shopContentItem;
    public List<Selvoro.Model.Task> task;
    public List<TransactionContentItem> transactionContentItem;
    public List<TransactionDailyMainUnit> transactionDailyMainUnit;
    public List<TransactionMainUnitShopItem> transactionMainUnitShopItem;
    public List<UserDailyCalendar> userDailyCalendar;
    public List<UserGameContent> userGameContent;
    public List<UserInvite> userInvite;
    public List<UserInviteReward> userInviteReward;
    public List<UserMainUnit> userMainUnit;
    public List<UserTask> userTask;
    public List<UserWinReward> userWinReward;
    public List<LuckySpinner> luckySpinner;
    public List<LuckySpinnerDetail> luckySpinnerDetail;
    public List<VideoAd> videoAd;
    public List<VideoAdsDetail> videoAdsDetail;
    /// <summary>
    /// Initialized here, so localData and gameResult are non-null on every new instance until
    /// something assigns over them.
    /// </summary>
    public LocalData localData = new LocalData();
    public List<ReportBugCategory> reportBugCategory;
    public List<LotteryModel> lotteryModel;
    public List<NotificationScheduleItem> notificationSchedule;
    public List<GameResult> gameResult = new List<GameResult>();

    public void SetGameResult(List<GameResult> tempGameResult)
    {
        // The old list is cleared in place, so any other holder of it sees it emptied. Passing the
        // current list back in leaves gameResult empty.
        if (gameResult != null)
            gameResult.Clear();
        gameResult = tempGameResult;
    }

    /// <summary>
    /// فقط کاتالوگ — JWT و ورود به بازی نباید به PushCatalogUser فرستاده شوند.
    /// </summary>
    public UserData CloneForCatalogSave()
    {
        // MemberwiseClone is shallow, so the clone shares every list with the original. Clearing
        // the clone's token leaves the original's token untouched, but changes to a list show up
        // in both objects.
        var c = (UserData)MemberwiseClone();
        c.token = null;
        return c;
    }
}
