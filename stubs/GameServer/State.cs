// The game server's stand-in: the state it keeps in memory (users by device, sessions and tokens, wallets,
// the catalog, games and bots, the release, inbox, friends, conversations, rooms, calendar, lottery).
// JSON nodes in the shapes the client's DTOs read; what a client writes is stored here and read back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed class Session
    {
        public int UserId;
        public string Access, Refresh;
        public DateTime AccessExpires, RefreshExpires;
        public bool Expired;
    }

    public sealed class ServerState
    {
        /// <summary>JSON as the client's Newtonsoft writes it: quotes and non-ASCII text not \u-escaped.</summary>
        public static readonly JsonSerializerOptions Wire = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public readonly object Gate = new object();
        public readonly Dictionary<int, JsonObject> Users = new Dictionary<int, JsonObject>();
        public readonly Dictionary<string, int> Devices = new Dictionary<string, int>();
        public readonly Dictionary<string, Session> AccessTokens = new Dictionary<string, Session>();
        public readonly Dictionary<string, Session> RefreshTokens = new Dictionary<string, Session>();
        public readonly Dictionary<int, JsonArray> Wallets = new Dictionary<int, JsonArray>();
        public readonly Dictionary<int, JsonArray> GameLevels = new Dictionary<int, JsonArray>();
        public readonly Dictionary<int, JsonArray> Inbox = new Dictionary<int, JsonArray>();
        public readonly Dictionary<int, JsonArray> Entitlements = new Dictionary<int, JsonArray>();
        public readonly Dictionary<int, JsonArray> Tickets = new Dictionary<int, JsonArray>();
        public readonly Dictionary<int, JsonObject> Calendar = new Dictionary<int, JsonObject>();
        public readonly Dictionary<int, JsonObject> Mining = new Dictionary<int, JsonObject>();
        public readonly Dictionary<int, HashSet<int>> Claimed = new Dictionary<int, HashSet<int>>();
        public readonly Dictionary<int, DateTime> SpinsAt = new Dictionary<int, DateTime>();     // when a user's spins were last counted
        public readonly Dictionary<int, JsonObject> Invites = new Dictionary<int, JsonObject>();
        public readonly List<JsonObject> FriendRequests = new List<JsonObject>();   // {id, fromUserId, toUserId, status, createdAt}
        public readonly List<JsonObject> Blocks = new List<JsonObject>();           // {userId, targetUserId, createdAt}
        public readonly Dictionary<string, JsonObject> FriendFlags = new Dictionary<string, JsonObject>(); // "me:friend" -> {isFavorite,isMuted}
        public readonly Dictionary<long, JsonObject> Conversations = new Dictionary<long, JsonObject>();
        public readonly Dictionary<long, List<JsonObject>> Messages = new Dictionary<long, List<JsonObject>>();
        public readonly List<JsonObject> Transactions = new List<JsonObject>();
        public readonly List<JsonObject> Reports = new List<JsonObject>();
        public readonly List<JsonObject> Tickets2 = new List<JsonObject>();         // support tickets
        public Dictionary<string, JsonObject> SupportChats => Rest.GoftinoChats;    // the support-chat service's chats (Goftino.cs)
        public readonly List<JsonObject> Events = new List<JsonObject>();           // analytics events
        public readonly Dictionary<int, Room> Rooms = new Dictionary<int, Room>();
        public JsonObject Release;
        public readonly JsonObject Catalog;
        /// <summary>What a new user's inbox holds besides the welcome. The program adds the lottery's banner (Seed.Banner); a
        /// test's server starts without it, since a banner on screen holds the popups' one slot until it is closed.</summary>
        public readonly List<JsonObject> NewUserInbox = new List<JsonObject>();
        /// <summary>How far the console's `clock` moved the stand-in's time ahead of this machine's.</summary>
        public TimeSpan ClockAhead;
        /// <summary>The stand-in's time, which the rewards, the lotteries and the dates it writes read.</summary>
        public DateTime UtcNow => DateTime.UtcNow + ClockAhead;
        long _nextId = 1000;

        public ServerState()
        {
            Catalog = (JsonObject)JsonNode.Parse(Seed.Catalog);
            JsonArray games = new JsonArray(), rooms = new JsonArray(), quick = new JsonArray(), chestGames = Catalog["chest"]["ChestGames"].AsArray();
            int prio = 0;
            foreach (var (gid, name, players) in Seed.Games)
            {
                prio++;
                foreach (var (mode, i) in new[] { (32, gid), (2, gid + 1) })
                {
                    // A game's lengths in milliseconds (the client shows LengthTime / 1000 seconds).
                    var len = new JsonObject { ["Id"] = i, ["GameId"] = i, ["LengthTime"] = 30000, ["MinLengthTime"] = 10000, ["MaxLengthTime"] = 60000, ["BotMinLengthTime"] = 2000, ["BotMaxLengthTime"] = 5000, ["FirstLengthTime"] = 30000, ["EveryActionLengthTime"] = 15000, ["EndTurnLengthTime"] = 5000, ["EndRoundLengthTime"] = 5000 };
                    games.Add(new JsonObject { ["Id"] = i, ["Name"] = name, ["GameMode"] = mode, ["DifficultyGrade"] = 28, ["PlayerNumber"] = Bits(2, players), ["GameType"] = 1, ["GameRound"] = 1 << 1 | 1 << 3 | 1 << 5 | 1 << 7, ["Icon"] = $"games/{gid}.png", ["Background"] = $"games/{gid}_bg.png", ["Banner"] = $"games/{gid}_banner.png", ["State"] = 1, ["Priority"] = prio, ["Chest"] = 1, ["gameLengths"] = new JsonArray(len) });
                    rooms.Add(new JsonObject { ["Id"] = i, ["GameId"] = i, ["RoomLevel"] = 1, ["IsPrivate"] = false, ["IsChat"] = true, ["IsVoice"] = false, ["IsShow"] = true, ["MinPlayerNumber"] = 1 << Math.Min(players, 2), ["MaxPlayerNumber"] = 1 << players, ["GameMode"] = mode, ["DifficultyGrade"] = 1, ["GameType"] = 1, ["GameRound"] = 1, ["ChestId"] = 1, ["GameLengthId"] = i, ["IsBot"] = mode == 2, ["IsQuickMatch"] = true, ["StarterChairNum"] = 0 });
                    quick.Add(new JsonObject { ["Id"] = i, ["GameId"] = i, ["BaseTimeToStartWithBot"] = 20, ["TimeToStartWithBotPerUserCount"] = 5, ["BaseTimeToAddAhumanBot"] = 10, ["TimeToAddAhumanBotPerUserCount"] = 5, ["CalculateTimesBaseOnUserInThisGame"] = true, ["RegionConsider"] = false, ["PlatformConsider"] = false, ["MinUserLevel"] = 0, ["MaxUserLevel"] = 1000 });
                    chestGames.Add(new JsonObject { ["Id"] = i, ["GameId"] = i, ["ChestId"] = 1 });
                }
            }
            Catalog["game"] = new JsonObject { ["Games"] = games, ["RoomConfigDefaults"] = rooms, ["QuickMatchConfigs"] = quick };
            // The lotteries run since yesterday, the first for two days and three hours more, the next for a week (local times, as
            // the client compares them with its clock); bots hold tickets in them.
            var lotteries = Catalog["lotteries"].AsArray();
            for (int i = 0; i < lotteries.Count; i++)
            {
                lotteries[i]["startDateTime"] = UtcNow.ToLocalTime().AddDays(-1).ToString("s");
                lotteries[i]["endDateTime"] = UtcNow.ToLocalTime().AddDays(i == 0 ? 2 : 7).AddHours(3).ToString("s");
            }
            foreach (var (user, lottery, n) in new[] { (901, 1, 4), (902, 1, 2), (903, 2, 3) })
            {
                if (!Tickets.ContainsKey(user)) Tickets[user] = new JsonArray();
                for (int i = 0; i < n; i++) Tickets[user].Add(new JsonObject { ["lotteryId"] = lottery, ["userId"] = user });
            }
            var rel = DateTime.UtcNow.AddDays(-1).ToString("o");
            Release = new JsonObject
            {
                ["Id"] = 1, ["Name"] = "1.0.0", ["BundleVersionCode"] = 1000000, ["Version"] = "1.0.0",
                ["DownloadAddress"] = "http://127.0.0.1/download", ["ShowUpdate"] = false, ["ForceUpdate"] = false,
                ["LastForceUpdateVersion"] = null, ["ReleaseDate"] = rel, ["UserDescription"] = "", ["DeveloperDescription"] = ""
            };
            // Bots are users too: each bot entry carries its user.
            foreach (JsonObject bot in Catalog["bots"].AsArray())
            {
                var u = NewUser(null, bot["UserId"].GetValue<int>());
                u["Username"] = bot["name"].GetValue<string>();
                u["Name"] = bot["name"].GetValue<string>();
                u["typeUser"] = 2;
                bot.Remove("name");
                bot["user"] = u.DeepClone();
            }
        }

        public long NextId() { lock (Gate) return ++_nextId; }

        /// <summary>A new user (registered now) for a device, with a wallet and game levels.</summary>
        public JsonObject NewUser(string deviceGuid, int id = 0)
        {
            lock (Gate)
            {
                if (id == 0) id = (int)++_nextId;
                var now = UtcNow.ToString("o");
                var u = new JsonObject
                {
                    ["Id"] = id, ["Username"] = "user" + id, ["Name"] = "Player " + id, ["Description"] = "",
                    ["RegisterDateTime"] = now, ["StartDateTime"] = now, ["Avatar"] = "avatars/1.png", ["Language"] = "fa",
                    ["SoundEffect"] = true, ["Music"] = true, ["ReferralCode"] = "R" + id.ToString("X5"),
                    ["UserScore"] = 0, ["UserCoin"] = 1000, ["UserGem"] = 10, ["UserLevel"] = 1, ["IsOnline"] = false,
                    ["IsBlocked"] = false, ["IsDisable"] = false, ["IsDelete"] = false, ["DeviceGuid"] = deviceGuid,
                    ["IsActiveAccount"] = true, ["Friends"] = new JsonArray(), ["UserGameLevel"] = new JsonArray()
                };
                Users[id] = u;
                if (deviceGuid != null) Devices[deviceGuid] = id;
                var w = new JsonArray();
                foreach (JsonObject mu in Catalog["mainUnits"].AsArray())
                    w.Add(new JsonObject { ["Id"] = id * 10 + mu["Id"].GetValue<int>(), ["IdUser"] = id, ["IdMainUnit"] = mu["Id"].GetValue<int>(), ["Amount"] = mu["InitialAmount"].GetValue<long>() });
                Wallets[id] = w;
                var levels = new JsonArray();
                foreach (JsonObject g in Catalog["game"]["Games"].AsArray())
                    levels.Add(new JsonObject { ["Id"] = id * 100 + g["Id"].GetValue<int>(), ["UserId"] = id, ["GameId"] = g["Id"].GetValue<int>(), ["GameLevel"] = 0, ["Played"] = 0, ["Winner"] = 0, ["GameRank"] = 0, ["GameScore"] = 0 });
                GameLevels[id] = levels;
                Inbox[id] = new JsonArray(new JsonObject
                {
                    ["id"] = ++_nextId, ["title"] = "Welcome", ["category"] = 1, ["description"] = "Welcome to the game.",
                    ["createdAt"] = now, ["isRead"] = false, ["listItem"] = new JsonArray()
                });
                foreach (var message in NewUserInbox)
                {
                    var m = (JsonObject)message.DeepClone();
                    m["id"] = ++_nextId;
                    m["createdAt"] = now;
                    Inbox[id].Add(m);
                }
                return u;
            }
        }

        public Session Issue(int userId)
        {
            lock (Gate)
            {
                var s = new Session
                {
                    UserId = userId, Access = "at-" + Guid.NewGuid().ToString("N"), Refresh = "rt-" + Guid.NewGuid().ToString("N"),
                    AccessExpires = DateTime.UtcNow.AddHours(12), RefreshExpires = DateTime.UtcNow.AddDays(30)
                };
                AccessTokens[s.Access] = s;
                RefreshTokens[s.Refresh] = s;
                return s;
            }
        }

        /// <summary>The user an access token belongs to, or 0 when unknown or expired.</summary>
        public int UserOf(string access)
        {
            lock (Gate)
                return access != null && AccessTokens.TryGetValue(access, out var s) && !s.Expired && s.AccessExpires > DateTime.UtcNow ? s.UserId : 0;
        }

        public void ExpireTokens() { lock (Gate) foreach (var s in AccessTokens.Values) s.Expired = true; }

        /// <summary>Adds to a user's main unit (wallet); false when the balance would go negative.</summary>
        public bool AddUnit(int userId, int unitId, long delta)
        {
            lock (Gate)
            {
                var row = Wallets[userId].OfType<JsonObject>().FirstOrDefault(r => r["IdMainUnit"].GetValue<int>() == unitId);
                if (row == null) Wallets[userId].Add(row = new JsonObject { ["Id"] = userId * 10 + unitId, ["IdUser"] = userId, ["IdMainUnit"] = unitId, ["Amount"] = 0L });
                long v = row["Amount"].GetValue<long>() + delta;
                if (v < 0) return false;
                row["Amount"] = v;
                var u = Users[userId];
                if (unitId == 1) u["UserCoin"] = v;
                if (unitId == 2) u["UserGem"] = v;
                return true;
            }
        }

        /// <summary>Copies the body's members onto the target, matching names without case.</summary>
        public static void Merge(JsonObject target, JsonObject body, params string[] only)
        {
            if (body == null) return;
            foreach (var kv in body.ToList())
            {
                if (only.Length > 0 && !only.Contains(kv.Key, StringComparer.OrdinalIgnoreCase)) continue;
                var key = target.Select(t => t.Key).FirstOrDefault(k => string.Equals(k, kv.Key, StringComparison.OrdinalIgnoreCase)) ?? kv.Key;
                target[key] = kv.Value?.DeepClone();
            }
        }

        /// <summary>The client's encoding of a set of counts (player numbers, rounds): bit n stands for n.</summary>
        public static int Bits(int from, int to) => Enumerable.Range(from, to - from + 1).Sum(n => 1 << n);

        public static JsonNode Get(JsonObject o, string name) =>
            o?.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
    }

    /// <summary>A room: its game, its seats and members; game messages go to the other members.</summary>
    public sealed class Room
    {
        public int Id, GameId, OwnerId;
        public JsonObject Info;
        public readonly List<int> Members = new List<int>();
        public readonly HashSet<int> Ready = new HashSet<int>(), Seated = new HashSet<int>(), Viewers = new HashSet<int>();
        public bool Started;
        /// <summary>Each member's chair (255: standing), when each entered, when the room was made and started.</summary>
        public readonly Dictionary<int, int> Chairs = new Dictionary<int, int>();
        public readonly Dictionary<int, DateTime> Entered = new Dictionary<int, DateTime>();
        public DateTime Created = DateTime.UtcNow;
        public DateTime? StartedAt;
    }
}
