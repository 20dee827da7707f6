/*
 * Holds the daily-calendar state and reward data from the server, and maps server error ids onto
 * the two cases the client acts on. Each error has a current id and an older id, and both are
 * accepted.
 */
using System;
using System.Collections.Generic;

namespace Selvoro.Model.DailyCalendar
{
    [Serializable]
    public class DailyCalendarState
    {
        public int currentDay;
        public bool canClaimToday;
        public string serverDate;
        public List<DailyCalendarDay> days;
        public DailyCalendarClaimedReward claimedReward;
    }

    [Serializable]
    public class DailyCalendarDay
    {
        public int day;
        /// <summary>
        /// Nullable, so a day may come without a reward unit or value, while a claimed reward
        /// always has both.
        /// </summary>
        public byte? mainUnitId;
        public int? value;
        public string status;
    }

    [Serializable]
    public class DailyCalendarClaimedReward
    {
        public int day;
        public byte mainUnitId;
        public int value;
    }

    public static class DailyCalendarErrorCodes
    {
        /// <summary>
        /// Each condition has a 21xx id and an older 16xx id; the checks below treat the pair as
        /// one case.
        /// </summary>
        public const int AlreadyClaimedToday = 2101;
        public const int AlreadyClaimedTodayLegacy = 1601;
        public const int CatalogEmpty = 2102;
        public const int CatalogEmptyLegacy = 1602;
        public const int BadRewardConfig = 2103;
        public const int BadRewardConfigLegacy = 1603;
        public const int MissingDayInCatalog = 2104;
        public const int MissingDayInCatalogLegacy = 1604;
        public const int BadRequest = 1400;

        public static bool IsAlreadyClaimedToday(int id) =>
            id == AlreadyClaimedToday || id == AlreadyClaimedTodayLegacy;

        /// <summary>
        /// The catalog and configuration errors are grouped together, so any of the six ids means
        /// the calendar cannot be offered.
        /// </summary>
        public static bool IsFeatureUnavailable(int id) =>
            id == CatalogEmpty || id == CatalogEmptyLegacy ||
            id == BadRewardConfig || id == BadRewardConfigLegacy ||
            id == MissingDayInCatalog || id == MissingDayInCatalogLegacy;
    }
}
