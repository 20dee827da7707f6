/*
 * Serializable shape of one scheduled notification: key, texts, channel, an enabled flag and a
 * schedule type, with every time value kept as a string.
 */
using System;

namespace Selvoro.Model.Notification
{
    [Serializable]
    public class NotificationScheduleItem
    {
        public string key;
        public string title;
        public string body;
        public string channelId;
        public bool enabled;
        public string scheduleType;
        public string fireAtUtc;
        public string fireTimeOfDayUtc;
        public string[] daysOfWeekUtc;
        public string startUtc;
        public string endUtc;
    }
}
