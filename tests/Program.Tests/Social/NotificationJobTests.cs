/*
 * Checks that the notification schedule saved in PlayerPrefs under Saved follows the server's
 * catalog from one launch to the next. The first launch saves a daily entry. The server's list is
 * then replaced by a single weekly entry, and the second launch on the same server must save the
 * weekly entry and drop the daily one instead of merging them.
 */
using System.Text.Json.Nodes;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class NotificationJobTests : SocialSession
    {
        const string Saved = "LOCAL_NOTIFICATION_SYNC_STATE_V2";

        [Fact]
        public void C9_each_launch_keeps_the_servers_new_notification_schedule()
        {
            Boot(Serve());
            PlayToMainMenu();
            Assert.True(EngineHost.RunUntil(() => PlayerPrefs.GetString(Saved, "").Contains("\"daily\""), Frames));
            Locked(s => s.Catalog["notifications"] = new JsonArray(new JsonObject { ["key"] = "weekly", ["title"] = "Weekly", ["enabled"] = true,
                ["scheduleType"] = "weekly", ["fireTimeOfDayUtc"] = "10:00:00", ["daysOfWeekUtc"] = new JsonArray("Friday") }));
            // The next launch, from the data this one saved.
            GameStart.Unload();
            Boot(server);
            PlayToMainMenu();
            Assert.True(EngineHost.RunUntil(() => PlayerPrefs.GetString(Saved, "").Contains("\"weekly\""), Frames));
            Assert.DoesNotContain("\"daily\"", PlayerPrefs.GetString(Saved, ""));
        }
    }
}
