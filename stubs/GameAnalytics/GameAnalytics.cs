// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): no network; every event is written to the
// console through Debug.Log and counted, so a caller can see what was sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined = 0, Start = 1, Complete = 2, Fail = 3 }

    public static class GameAnalytics
    {
        public static bool Initialized { get; private set; }
        public static string CustomId { get; private set; }
        public static int EventCount { get; private set; }

        public static void Initialize()
        {
            if (Initialized) return;
            Initialized = true;
            Debug.Log("[GameAnalytics] initialized");
        }

        public static void SetCustomId(string customId) { CustomId = customId; }

        public static void NewDesignEvent(string eventName) => Send("design " + eventName);
        public static void NewDesignEvent(string eventName, float eventValue) => Send("design " + eventName + " value=" + eventValue);
        public static void NewDesignEvent(string eventName, IDictionary<string, object> customFields, bool mergeFields)
            => Send("design " + eventName + " fields=" + (customFields?.Count ?? 0));

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
            => Send($"business {currency} {amount} {itemType}/{itemId} cart={cartType}");

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01) => Send($"progression {status} {progression01}");
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02)
            => Send($"progression {status} {progression01}:{progression02}");
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03)
            => Send($"progression {status} {progression01}:{progression02}:{progression03}");

        /// <summary>
        /// Every event is counted and logged here whether or not Initialize has run, whereas the
        /// real SDK does not send events before it is initialized.
        /// </summary>
        static void Send(string description)
        {
            EventCount++;
            Debug.Log("[GameAnalytics] " + description);
        }
    }
}
