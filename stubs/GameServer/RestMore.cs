// The game server's stand-in: the REST routes beyond the boot chain (account, profile, market, rewards, lottery,
// friends, conversations, invites, reports, support tickets, stickers, analytics), plain in-memory behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    static partial class Rest
    {
        /// <summary>One-time codes sent for a phone or e-mail (printed on the console, as an SMS would arrive).</summary>
        public static readonly Dictionary<string, int> Otps = new Dictionary<string, int>();
        static readonly Random Rng = new Random();

        static JsonObject U(int id) => S.Users.TryGetValue(id, out var u) ? u : null;
        static JsonObject Base(int id) { var u = U(id); return new JsonObject { ["userId"] = id, ["username"] = Clone(u?["Username"]), ["name"] = Clone(u?["Name"]), ["avatar"] = Clone(u?["Avatar"]) }; }
        static JsonObject Page(IEnumerable<JsonNode> items, int size) { var l = items.ToList(); return new JsonObject { ["items"] = Arr(l.Take(size)), ["pageSize"] = size, ["hasMore"] = l.Count > size, ["totalCount"] = l.Count }; }
        static int Size(Req r) => int.TryParse(r.Q("size"), out var s) && s > 0 ? s : 20;

        static JsonObject SendOtp(string key)
        {
            int code = Rng.Next(1000, 10000);
            Otps[key] = code;
            Console.WriteLine($"[otp] {key} -> {code}");
            return new JsonObject { ["otpRetryAt"] = DateTime.UtcNow.AddSeconds(120).ToString("o") };
        }

        static bool CheckOtp(string key, JsonNode otp) => otp != null && Otps.TryGetValue(key, out var c) && c == Int(otp) && Otps.Remove(key);

        /// <summary>Switch-login by phone or e-mail: without otp a code is sent; with it the device signs in to that account.</summary>
        static object SwitchLogin(Req r, string kind, string field)
        {
            string id = r.F(kind)?.ToString(), guid = r.F("deviceGuid")?.ToString();
            if (string.IsNullOrWhiteSpace(id)) return Err(400, 1101, kind + " is required");
            if (r.F("otp") == null) return SendOtp(kind + ":" + id);
            if (!CheckOtp(kind + ":" + id, r.F("otp"))) return Err(400, 1106, "Invalid or expired code");
            var u = S.Users.Values.FirstOrDefault(x => x[field]?.ToString() == id);
            bool isNew = u == null;
            if (isNew) { u = S.NewUser(guid); u[field] = id; }
            if (guid != null) { S.Devices[guid] = Int(u["Id"]); u["DeviceGuid"] = guid; }
            return Login(Int(u["Id"]), isNew);
        }

        static JsonObject Friend(int me, int other)
        {
            var f = S.FriendFlags.GetValueOrDefault(me + ":" + other) ?? new JsonObject();
            var req = S.FriendRequests.FirstOrDefault(x => Int(x["status"]) == 1 && Pair(x, me, other));
            return new JsonObject { ["id"] = Long(req?["id"]), ["user"] = Base(other), ["isFavorite"] = f["isFavorite"]?.GetValue<bool>() ?? false, ["isMuted"] = f["isMuted"]?.GetValue<bool>() ?? false, ["friendsSince"] = Clone(req?["respondedAt"]) };
        }

        static bool Pair(JsonObject x, int a, int b) => (Int(x["fromUserId"]) == a && Int(x["toUserId"]) == b) || (Int(x["fromUserId"]) == b && Int(x["toUserId"]) == a);
        static IEnumerable<int> Friends(int me) => S.FriendRequests.Where(x => Int(x["status"]) == 1 && (Int(x["fromUserId"]) == me || Int(x["toUserId"]) == me)).Select(x => Int(x["fromUserId"]) == me ? Int(x["toUserId"]) : Int(x["fromUserId"]));
        static bool Blocked(int me, int other) => S.Blocks.Any(b => Int(b["userId"]) == me && Int(b["targetUserId"]) == other);

        static int Relationship(int me, int other, out long? pending)
        {
            pending = null;
            if (Blocked(me, other)) return 4;
            if (Friends(me).Contains(other)) return 3;
            var p = S.FriendRequests.FirstOrDefault(x => Int(x["status"]) == 0 && Pair(x, me, other));
            if (p == null) return 0;
            pending = Long(p["id"]);
            return Int(p["fromUserId"]) == me ? 1 : 2;
        }

        static JsonObject Conversation(long id, int me)
        {
            var c = (JsonObject)S.Conversations[id].DeepClone();
            var members = c["members"].AsArray().Select(Int).ToList();
            var msgs = S.Messages[id].Where(m => !(m["IsDeleted"]?.GetValue<bool>() ?? false)).ToList();
            var last = msgs.LastOrDefault();
            long read = Long(c["read"]?[me.ToString()]);
            int other = members.FirstOrDefault(m => m != me);
            c["OtherUserId"] = other == 0 ? null : other;
            c["OtherUserName"] = Clone(U(other)?["Username"]);
            c["OtherUserAvatar"] = Clone(U(other)?["Avatar"]);
            c["LastMessagePreview"] = Clone(last?["Body"]);
            c["LastMessageAt"] = Clone(last?["SentAt"]);
            c["LastMessageId"] = last == null ? null : Long(last["Id"]);
            c["UnreadCount"] = msgs.Count(m => Long(m["Id"]) > read && Int(m["SenderId"]) != me);
            c["IsBlocked"] = other != 0 && Blocked(me, other);
            c["PeerLeft"] = c["Type"]?.ToString() == "PrivateChat" && members.Count < 2;
            c.Remove("members"); c.Remove("read");
            return c;
        }

        /// <summary>A lottery's ticket holders, most tickets first.</summary>
        static List<(int user, int n)> RankedTickets(int lotteryId) =>
            S.Tickets.Select(kv => (user: kv.Key, n: kv.Value.Count(t => Int(t["lotteryId"]) == lotteryId))).Where(x => x.n > 0).OrderByDescending(x => x.n).ToList();

        static object PostMessage(Req r, long convId, long? roomId)
        {
            if (!S.Messages.ContainsKey(convId)) return Err(404, 2020, "Conversation not found");
            if (roomId == null && Conversation(convId, r.Me)["PeerLeft"].GetValue<bool>()) return Err(409, 2022, "The other member left the conversation");
            var u = U(r.Me);
            var m = new JsonObject
            {
                ["Id"] = S.NextId(), ["SenderId"] = r.Me, ["SenderName"] = Clone(u["Username"]), ["SenderAvatar"] = Clone(u["Avatar"]), ["ConversationId"] = convId,
                ["RoomId"] = roomId, ["ReplyToMessageId"] = Clone(r.F("replyToMessageId")), ["typeId"] = Int(r.F("typeId")), ["Body"] = Clone(r.F("body")),
                ["sticker"] = r.F("stickerId") != null ? new JsonObject { ["stickerId"] = Int(r.F("stickerId")) } : null, ["SentAt"] = Now, ["IsDeleted"] = false
            };
            S.Messages[convId].Add(m);
            StickerSent(r);
            if (roomId == null) PushToMembers(convId, r.Me, 100151, m);
            return Clone(m);
        }

        /// <summary>Sends the connected users their server messages (set by the server when its socket starts).</summary>
        public static Action<int, JsonObject> Push;

        /// <summary>A message's change to the conversation's other members, over the socket (UpdateMessage, SendMessageFromServer).</summary>
        static void PushToMembers(long convId, int me, int todo, JsonObject m)
        {
            foreach (JsonNode member in S.Conversations[convId]["members"].AsArray())
                if (Int(member) != me) Push?.Invoke(Int(member), SocketHub.Message(todo, null, m.DeepClone()));
        }

        static JsonObject Calendar(int me)
        {
            var c = S.Calendar.GetValueOrDefault(me) ?? (S.Calendar[me] = new JsonObject { ["claimed"] = 0, ["lastClaim"] = null });
            int claimed = Int(c["claimed"]);
            bool today = c["lastClaim"]?.ToString() == S.UtcNow.ToString("yyyy-MM-dd");
            var days = S.Catalog["calendar"].AsArray();
            int current = claimed % days.Count + (today ? 0 : 1);
            return new JsonObject
            {
                ["currentDay"] = today ? (claimed - 1) % days.Count + 1 : current, ["canClaimToday"] = !today, ["serverDate"] = S.UtcNow.ToString("yyyy-MM-dd"),
                ["days"] = new JsonArray(days.Select(d => (JsonNode)new JsonObject { ["day"] = Clone(d["day"]), ["mainUnitId"] = Clone(d["mainUnitId"]), ["value"] = Clone(d["amount"]), ["status"] = Int(d["day"]) <= claimed % days.Count + (today && claimed % days.Count == 0 ? days.Count : 0) ? "claimed" : Int(d["day"]) == current && !today ? "can_claim" : "can_not_claim" }).ToArray())
            };
        }

        /// <summary>Adds the user's spins (unit 6) for the ends of the active spinner's cycles (TimeToAdd seconds each, from its
        /// start) since they were last counted, up to its MaxValue.</summary>
        static void AddSpins(int me)
        {
            var now = S.UtcNow;
            var sp = S.Catalog["spinner"]["Spinners"].AsArray().FirstOrDefault(x => DateTime.Parse(x["StartDateTime"].ToString()).ToUniversalTime() < now
                && DateTime.Parse(x["EndDateTime"].ToString()).ToUniversalTime() > now);
            if (sp == null || Int(sp["TimeToAdd"]) <= 0) return;
            var start = DateTime.Parse(sp["StartDateTime"].ToString()).ToUniversalTime();
            long Cycles(DateTime t) => (long)((t - start).TotalSeconds / Int(sp["TimeToAdd"]));
            lock (S.Gate)
            {
                long ended = S.SpinsAt.TryGetValue(me, out var last) ? Cycles(now) - Cycles(last) : 0;
                S.SpinsAt[me] = now;
                long have = Long(Of(S.Wallets, me).OfType<JsonObject>().FirstOrDefault(w => Int(w["IdMainUnit"]) == 6)?["Amount"]);
                if (ended > 0 && have < Int(sp["MaxValue"])) S.AddUnit(me, 6, Math.Min(ended, Int(sp["MaxValue"]) - have));
            }
        }

        static JsonObject Mining(int me, long? claimed = null)
        {
            const int cap = 500, rate = 60;
            var m = S.Mining.GetValueOrDefault(me) ?? (S.Mining[me] = new JsonObject { ["lastClaimAt"] = Now });
            var since = DateTime.Parse(m["lastClaimAt"].ToString()).ToUniversalTime();
            long coins = Math.Min(cap, (long)((S.UtcNow - since).TotalHours * rate));
            // A boost the state holds (its extra rate until its end) is answered as is.
            int boost = (int?)m["boostExtraRate"] ?? 0;
            return new JsonObject
            {
                ["cap"] = cap, ["rateCoinsPerHour"] = rate, ["effectiveRateCoinsPerHour"] = rate + boost, ["boostExtraRate"] = boost, ["boostExpiresAt"] = Clone(m["boostExpiresAt"]), ["currentCoins"] = coins, ["canClaim"] = coins > 0, ["isFull"] = coins >= cap,
                ["lastClaimAt"] = Clone(m["lastClaimAt"]), ["secondsToNextCoin"] = 3600 / rate, ["secondsToFull"] = (int)Math.Max(0, (cap - coins) * 3600 / rate), ["serverUtcNow"] = Now, ["claimedAmount"] = claimed
            };
        }

        static JsonObject Invite(int me)
        {
            var mine = S.Invites.Where(kv => Int(kv.Value["referrerId"]) == me).ToList();
            return new JsonObject { ["referralCode"] = Clone(U(me)["ReferralCode"]), ["confirmedCount"] = mine.Count, ["pendingCount"] = 0, ["totalInvited"] = mine.Count, ["totalCoinsEarned"] = mine.Count(kv => kv.Value["claimedAt"] != null) * 500L, ["levels"] = new JsonArray() };
        }

        static void MapMore(WebApplication app)
        {
            // ---- account (auth v2) ----
            Post(app, "/api/v2/auth/login/sms", r => SwitchLogin(r, "phone", "PhoneNumber"), false);
            Post(app, "/api/v2/auth/login/email", r => SwitchLogin(r, "email", "Email"), false);
            Post(app, "/api/v2/auth/login/user", r =>
            {
                var u = S.Users.Values.FirstOrDefault(x => x["Username"]?.ToString() == r.F("user")?.ToString());
                if (u == null || u["password"] == null || u["password"].ToString() != r.F("pass")?.ToString()) return Err(401, 1104, "Wrong username or password");
                if (r.F("deviceGuid")?.ToString() is string g) S.Devices[g] = Int(u["Id"]);
                return Login(Int(u["Id"]), false);
            }, false);
            foreach (var (kind, field) in new[] { ("email", "Email"), ("phone", "PhoneNumber") })
            {
                Post(app, "/api/v2/auth/otp/send/" + kind, r =>
                {
                    var v = r.F(kind)?.ToString();
                    if (string.IsNullOrWhiteSpace(v)) return Err(400, 1101, kind + " is required");
                    if (S.Users.Values.Any(x => x[field]?.ToString() == v && Int(x["Id"]) != r.Me)) return Err(409, kind == "email" ? 1102 : 1103, "Already bound to another account");
                    U(r.Me)[field + "NotConfirmed"] = v;
                    return SendOtp(kind + ":" + v);
                });
                Post(app, "/api/v2/auth/otp/verify/" + kind, r =>
                {
                    var u = U(r.Me);
                    var v = u[field + "NotConfirmed"]?.ToString();
                    if (v == null) return Err(400, 1107, "Request a code first");
                    if (!CheckOtp(kind + ":" + v, r.F("otp"))) return Err(400, 1106, "Invalid or expired code");
                    u[field] = v;
                    u[field + "NotConfirmed"] = null;
                    return new JsonObject { ["ok"] = true };
                });
            }
            Post(app, "/api/v2/auth/password/change", r =>
            {
                var u = U(r.Me);
                if (u["password"] != null && u["password"].ToString() != r.F("oldPass")?.ToString()) return Err(400, 1106, "Old password is wrong");
                if ((r.F("pass")?.ToString() ?? "").Length < 4) return Err(400, 1107, "Password is too short");
                u["password"] = r.F("pass").ToString();
                return new JsonObject { ["ok"] = true };
            });
            Get(app, "/api/v2/auth/devices", r => new JsonArray(S.Devices.Where(d => d.Value == r.Me).Select(d => (JsonNode)new JsonObject { ["id"] = Math.Abs(d.Key.GetHashCode() % 100000), ["deviceGuid"] = d.Key, ["userAgent"] = "", ["createDate"] = Clone(U(r.Me)["RegisterDateTime"]) }).ToArray()));
            Post(app, "/api/v2/auth/devices/{id}/unmap", r =>
            {
                var d = S.Devices.FirstOrDefault(x => x.Value == r.Me && Math.Abs(x.Key.GetHashCode() % 100000) == r.I("id"));
                if (d.Key == null) return Err(404, 1108, "Device not found");
                S.Devices.Remove(d.Key);
                return new JsonObject { ["ok"] = true };
            });

            // ---- users ----
            Put(app, "/api/v2/users/me", r =>
            {
                var name = r.F("username")?.ToString();
                if (name != null && S.Users.Values.Any(x => x["Username"]?.ToString() == name && Int(x["Id"]) != r.Me)) return Err(409, 2001, "Username is taken");
                // A gallery picture is equipped only when owned (free, or bought).
                if (S.Catalog["profilePictures"].AsArray().FirstOrDefault(p => r.F("profilePictureId") != null && Int(p["id"]) == Int(r.F("profilePictureId"))) is JsonNode wanted
                    && Int(wanted["price"]) > 0 && !Of(S.Entitlements, r.Me).Any(e => Int(e["targetId"]) == Int(wanted["id"]))) return Err(409, 1403, "Profile picture not owned");
                ServerState.Merge(U(r.Me), r.B, "username", "name", "birthDate", "gender", "avatar", "description", "profilePictureId", "gameContentId");
                // An equipped gallery picture becomes the avatar.
                if (S.Catalog["profilePictures"].AsArray().FirstOrDefault(p => r.F("profilePictureId") != null && Int(p["id"]) == Int(r.F("profilePictureId"))) is JsonNode pic) U(r.Me)["Avatar"] = Clone(pic["path"]);
                return Me(r.Me);
            });
            Put(app, "/api/v2/users/me/settings", r => { ServerState.Merge(U(r.Me), r.B, "soundEffect", "music"); return Me(r.Me); });
            Post(app, "/api/v2/users/me/sessions", r => { U(r.Me)["BundleVersionCode"] = Clone(r.F("bundleVersionCode")); U(r.Me)["LastOnlineDateTime"] = Now; return new JsonObject { ["ok"] = true }; });
            Get(app, "/api/v2/users/lookup", r => Arr(S.Users.Values.Where(u => (r.Q("id") == "" || u["Id"].ToString() == r.Q("id")) && (r.Q("username") == "" || u["Username"]?.ToString() == r.Q("username")) && (r.Q("name") == "" || (u["Name"]?.ToString() ?? "").Contains(r.Q("name"))))));
            Get(app, "/api/v2/users/{id}", r => U(r.I("id")) is JsonObject u ? Clone(u) : Err(404, 2004, "User not found"));
            Get(app, "/api/v2/users/me/profile-pictures", r => new JsonArray(S.Catalog["profilePictures"].AsArray().Select(p => (JsonNode)new JsonObject
            {
                ["id"] = Clone(p["id"]), ["name"] = "Avatar " + p["id"], ["imageUrl"] = Clone(p["path"]), ["displayOrder"] = Clone(p["id"]), ["inMarket"] = Int(p["price"]) > 0,
                ["owned"] = Int(p["price"]) == 0 || Of(S.Entitlements, r.Me).Any(e => Int(e["targetId"]) == Int(p["id"])), ["contentShopItemId"] = Int(p["price"]) > 0 ? 100 + Int(p["id"]) : null,
                ["mainUnitId"] = Clone(p["mainUnitId"]), ["basePrice"] = Clone(p["price"])
            }).ToArray()));
            Post(app, "/api/User/ProfileImageUpload", r => { U(r.Me)["Avatar"] = $"profile/{r.Me}.png"; return new JsonObject { ["avatar"] = $"profile/{r.Me}.png" }; });

            // ---- game, rooms, leaderboard ----
            Get(app, "/api/v2/game/length/{id}", r => Arr(S.Catalog["game"]["Games"].AsArray().Where(g => Int(g["Id"]) == r.I("id")).SelectMany(g => g["gameLengths"].AsArray())), false);
            // The snapshot LeaderboardBundle reads: this month's season, the global scope's season board (by score) and level board
            // (by level), each with its podium and the caller's neighbours, and the profiles the boards name.
            Get(app, "/api/v2/game/leaderboard", r =>
            {
                var players = S.Users.Values.Where(u => Int(u["typeUser"]) != 2).ToList();
                JsonObject Board(string field, string by)
                {
                    var ranked = players.OrderByDescending(u => Long(u[by])).ThenBy(u => Int(u["Id"])).ToList();
                    int me = ranked.FindIndex(u => Int(u["Id"]) == r.Me);
                    var entries = ranked.Select((u, i) => (JsonNode)new JsonObject { ["userId"] = Clone(u["Id"]), ["position"] = i + 1, [field] = Long(u[by]), ["placeChange"] = null }).ToList();
                    return new JsonObject { ["status"] = "active", ["participantCount"] = ranked.Count, ["callerPosition"] = me < 0 ? null : me + 1,
                        ["podium"] = new JsonArray(entries.Take(3).ToArray()), ["nearby"] = new JsonArray(entries.Skip(Math.Max(0, me - 2)).Take(5).Select(e => e.DeepClone()).ToArray()) };
                }
                var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                return new JsonObject
                {
                    ["generatedAtUtc"] = Now,
                    ["season"] = new JsonObject { ["id"] = month.Year * 100 + month.Month, ["name"] = month.ToString("yyyy-MM"), ["startDate"] = month.ToString("yyyy-MM-dd"),
                        ["endDateExclusive"] = month.AddMonths(1).ToString("yyyy-MM-dd"), ["startsAtUtc"] = month.ToString("o"), ["endsAtUtc"] = month.AddMonths(1).ToString("o") },
                    ["global"] = new JsonObject { ["name"] = "Global", ["season"] = Board("score", "UserScore"), ["level"] = Board("level", "UserLevel") },
                    ["games"] = new JsonArray(),
                    ["users"] = new JsonArray(players.Select(u => (JsonNode)Base(Int(u["Id"]))).ToArray())
                };
            });
            Get(app, "/api/v2/rooms/me/current", r => Rooms.Current(S, r.Me));
            Post(app, "/api/v2/rooms/{id}/messages", r =>
            {
                long conv = -r.L("id");
                if (!S.Conversations.ContainsKey(conv)) { S.Conversations[conv] = new JsonObject { ["Id"] = conv, ["Name"] = "Room " + r.L("id"), ["Type"] = "Room", ["TypeId"] = 3, ["RoomId"] = r.L("id"), ["members"] = new JsonArray(), ["read"] = new JsonObject() }; S.Messages[conv] = new List<JsonObject>(); }
                return PostMessage(r, conv, r.L("id"));
            });

            // ---- market ----
            Get(app, "/api/v2/market/me/entitlement", r => Clone(Of(S.Entitlements, r.Me)));
            Get(app, "/api/v2/market/me/package", r => new JsonArray());
            Post(app, "/api/v2/market/main/purchase/init", r =>
            {
                var item = S.Catalog["market"]["mainItems"].AsArray().FirstOrDefault(i => Int(i["id"]) == Int(r.F("mainShopItemId")));
                if (item == null) return Err(404, 3004, "Shop item not found");
                if (r.F("orderId") != null && S.Transactions.Any(x => x["orderId"]?.ToString() == r.F("orderId").ToString())) return Err(409, 1806, "Order already exists");
                var t = new JsonObject { ["transactionId"] = S.NextId(), ["orderId"] = r.F("orderId")?.ToString() ?? Guid.NewGuid().ToString("N"), ["productId"] = Clone(item["productId"]), ["marketPlatformId"] = Clone(r.F("marketPlatformId")), ["basePrice"] = Clone(item["basePrice"]), ["userId"] = r.Me, ["itemId"] = Int(item["id"]), ["state"] = 1 };
                S.Transactions.Add(t);
                return Clone(t);
            });
            Post(app, "/api/v2/market/main/purchase/verify", r =>
            {
                var t = S.Transactions.FirstOrDefault(x => Int(x["userId"]) == r.Me && (Long(x["transactionId"]) == Long(r.F("transactionId")) || x["orderId"]?.ToString() == r.F("orderId")?.ToString()));
                if (t == null) return Err(404, 3005, "Order not found");
                if (string.IsNullOrEmpty(r.F("purchaseToken")?.ToString())) return Err(400, 3006, "Purchase token is required");
                if (Int(t["state"]) != 2)
                {
                    t["state"] = 2;
                    t["verifiedDateTime"] = Now;
                    foreach (var rw in S.Catalog["market"]["rewards"].AsArray().Where(x => Int(x["shopScope"]) == 1 && Int(x["shopItemId"]) == Int(t["itemId"]) && Int(x["rewardType"]) == 1))
                        S.AddUnit(r.Me, Int(rw["targetId"]), Long(rw["quantity"]));
                }
                return new JsonObject { ["transactionId"] = Clone(t["transactionId"]), ["state"] = 2, ["productId"] = Clone(t["productId"]), ["verifiedDateTime"] = Clone(t["verifiedDateTime"]) };
            });
            Post(app, "/api/v2/market/content/purchase", r =>
            {
                int id = Int(r.F("contentShopItemId"));
                var item = S.Catalog["market"]["contentItems"].AsArray().FirstOrDefault(i => Int(i["id"]) == id);
                // A priced profile picture is a content item of its own (100 + its id), whose reward is that picture.
                var picture = S.Catalog["profilePictures"].AsArray().FirstOrDefault(p => Int(p["price"]) > 0 && 100 + Int(p["id"]) == id);
                if (picture != null) item = new JsonObject { ["id"] = id, ["mainUnitId"] = Clone(picture["mainUnitId"]), ["basePrice"] = Clone(picture["price"]) };
                if (item == null) return Err(404, 3004, "Content item not found");
                if (!S.AddUnit(r.Me, Int(item["mainUnitId"]), -Long(item["basePrice"]))) return Err(400, 1814, "Not enough balance");
                if (picture != null) Of(S.Entitlements, r.Me).Add(new JsonObject { ["id"] = S.NextId(), ["rewardType"] = 2, ["targetId"] = Clone(picture["id"]), ["shopScope"] = 2, ["ownedDateTime"] = Now, ["state"] = 1 });
                foreach (var rw in S.Catalog["market"]["rewards"].AsArray().Where(x => Int(x["shopScope"]) == 2 && Int(x["shopItemId"]) == id))
                    Of(S.Entitlements, r.Me).Add(new JsonObject { ["id"] = S.NextId(), ["rewardType"] = Clone(rw["rewardType"]), ["targetId"] = Clone(rw["targetId"]), ["shopScope"] = 2, ["ownedDateTime"] = Now, ["state"] = 1 });
                return new JsonObject { ["transactionId"] = S.NextId(), ["contentShopItemId"] = id, ["finalPrice"] = Clone(item["basePrice"]), ["payMainUnitId"] = Clone(item["mainUnitId"]), ["state"] = 2 };
            });
            Post(app, "/api/v2/market/offer-code/validate", r =>
            {
                var c = S.Catalog["offerCodes"].AsArray().FirstOrDefault(o => string.Equals(o["code"].ToString(), r.F("code")?.ToString(), StringComparison.OrdinalIgnoreCase));
                if (c == null) return new JsonObject { ["success"] = false, ["message"] = "Invalid code", ["code"] = Clone(r.F("code")) };
                var o = (JsonObject)c.DeepClone();
                o["success"] = true; o["message"] = "OK"; o["targetShopType"] = Clone(r.F("shopScope"));
                return o;
            });
            Post(app, "/api/Market/GetMainUnit", r => Clone(S.Catalog["mainUnits"]));
            Post(app, "/api/Market/GetGameContent", r => new JsonArray());
            Post(app, "/api/Market/GetUserGameContent", r => Clone(Of(S.Entitlements, r.Me)));
            Post(app, "/api/Market/GetTransactionDailyMainUnit", r => Arr(S.Transactions.Where(t => Int(t["userId"]) == r.Me && t["daily"] != null)));
            Post(app, "/api/Market/GetTransactionContentItem", r => Arr(S.Transactions.Where(t => Int(t["userId"]) == r.Me && t["contentShopItemId"] != null)));
            Post(app, "/api/Market/AddTransactionDailyMainUnit", r => { var t = (JsonObject)r.B.DeepClone(); t["userId"] = r.Me; t["daily"] = true; S.Transactions.Add(t); return new JsonObject { ["ok"] = true }; });
            Post(app, "/api/Market/AddUserWinReward", r =>
            {
                int unit = Int(r.F("IdMainUnit") ?? r.F("MainUnitId")); long amount = Long(r.F("Amount") ?? r.F("Value"));
                if (unit != 0 && amount > 0) S.AddUnit(r.Me, unit, amount);
                return new JsonObject { ["ok"] = true };
            });

            // ---- rewards: spinner, video ads, calendar, mining, social media ----
            Post(app, "/api/v2/spinner/claim", r =>
            {
                AddSpins(r.Me);
                // The server draws the slot by the slots' chances, unless the request names one; each spin takes one of the user's spins (unit 6).
                var slots = S.Catalog["spinner"]["Details"].AsArray().Where(x => Int(x["LuckySpinnerId"]) == Int(r.F("luckySpinnerId"))).ToList();
                double roll = Rng.NextDouble() * slots.Sum(x => (double)x["Chance"]);
                var d = r.F("luckySpinnerDetailsId") != null ? slots.FirstOrDefault(x => Int(x["Id"]) == Int(r.F("luckySpinnerDetailsId")))
                    : slots.FirstOrDefault(x => (roll -= (double)x["Chance"]) < 0) ?? slots.LastOrDefault();
                if (d == null) return Err(400, 5001, "Unknown spinner slot");
                if (!S.AddUnit(r.Me, 6, -1)) return Err(409, 5003, "No spins left");
                S.AddUnit(r.Me, Int(d["MainUnitId"]), Long(d["Value"]));
                return new JsonObject { ["Id"] = S.NextId(), ["UserId"] = r.Me, ["LuckySpinnerId"] = Clone(d["LuckySpinnerId"]), ["LuckySpinnerDetailsId"] = Clone(d["Id"]), ["DateTime"] = Now };
            });
            Post(app, "/api/v2/video-ad/claim", r =>
            {
                var d = S.Catalog["videoAd"]["Details"].AsArray().FirstOrDefault(x => Int(x["Id"]) == Int(r.F("videoAdsDetailsId")) && Int(x["VideoAdsId"]) == Int(r.F("videoAdsId")));
                if (d == null) return Err(400, 5002, "Unknown video ad reward");
                S.AddUnit(r.Me, Int(d["MainUnitId"]), Long(d["Value"]));
                S.AddUnit(r.Me, 7, 1); // main unit 7 counts the tiers claimed
                return new JsonObject { ["Id"] = S.NextId(), ["UserId"] = r.Me, ["VideoAdsId"] = Clone(d["VideoAdsId"]), ["VideoAdsDetailsId"] = Clone(d["Id"]), ["DateTime"] = Now };
            });
            Get(app, "/api/v2/daily-calendar", r => Calendar(r.Me));
            Post(app, "/api/v2/daily-calendar/claim", r =>
            {
                var st = Calendar(r.Me);
                if (!st["canClaimToday"].GetValue<bool>()) return Err(409, 2101, "Already claimed today");
                var day = S.Catalog["calendar"].AsArray()[st["currentDay"].GetValue<int>() - 1];
                S.AddUnit(r.Me, Int(day["mainUnitId"]), Long(day["amount"]));
                var c = S.Calendar[r.Me];
                c["claimed"] = Int(c["claimed"]) + 1;
                c["lastClaim"] = S.UtcNow.ToString("yyyy-MM-dd");
                var res = Calendar(r.Me);
                res["claimedReward"] = new JsonObject { ["day"] = Clone(day["day"]), ["mainUnitId"] = Clone(day["mainUnitId"]), ["value"] = Clone(day["amount"]) };
                return res;
            });
            Get(app, "/api/v2/coin-mining", r => Mining(r.Me));
            Post(app, "/api/v2/coin-mining/claim", r =>
            {
                long coins = Long(Mining(r.Me)["currentCoins"]);
                if (coins <= 0) return Err(409, 5004, "Nothing to claim yet");
                S.AddUnit(r.Me, 1, coins);
                S.Mining[r.Me]["lastClaimAt"] = Now;
                return Mining(r.Me, coins);
            });
            Func<int, JsonNode> social = me => new JsonArray(S.Catalog["socialMedia"].AsArray().Select(s => (JsonNode)new JsonObject
            {
                ["id"] = Clone(s["id"]), ["name"] = Clone(s["title"]), ["icon"] = "social/" + s["id"] + ".png", ["link"] = Clone(s["link"]), ["mainUnitId"] = Clone(s["mainUnitId"]),
                ["rewardAmount"] = Clone(s["amount"]), ["order"] = Clone(s["id"]), ["claimed"] = S.Claimed.GetValueOrDefault(me)?.Contains(Int(s["id"])) ?? false
            }).ToArray());
            Get(app, "/api/v2/social-media-rewards", r => social(r.Me));
            Post(app, "/api/v2/social-media-rewards/{id}/claim", r =>
            {
                var s = S.Catalog["socialMedia"].AsArray().FirstOrDefault(x => Int(x["id"]) == r.I("id"));
                if (s == null) return Err(404, 5005, "Unknown reward");
                var set = S.Claimed.GetValueOrDefault(r.Me) ?? (S.Claimed[r.Me] = new HashSet<int>());
                if (!set.Add(r.I("id"))) return Err(409, 5006, "Already claimed");
                S.AddUnit(r.Me, Int(s["mainUnitId"]), Long(s["amount"]));
                return social(r.Me);
            });

            // ---- lottery ----
            Get(app, "/api/v2/lottery", r => Arr(S.Catalog["lotteries"].AsArray().Select(l => Lottery((JsonObject)l, r.Me))), false);
            // The draws ended (past their end): each prize, in order, to the next of the ranked ticket holders.
            Get(app, "/api/v2/lottery/history", r => new JsonArray(S.Catalog["lotteries"].AsArray().OfType<JsonObject>().Where(l => l["endDateTime"] != null && DateTime.Parse(l["endDateTime"].ToString()) < S.UtcNow.ToLocalTime()).Select(l =>
            {
                var o = (JsonObject)Lottery(l, r.Me);
                var ranked = RankedTickets(Int(l["id"]));
                o["winners"] = new JsonArray((l["prizes"] as JsonArray ?? new JsonArray()).Take(ranked.Count).Select((p, i) => (JsonNode)new JsonObject
                    { ["user"] = new JsonObject { ["id"] = ranked[i].user, ["username"] = Clone(U(ranked[i].user)?["Username"]), ["name"] = Clone(U(ranked[i].user)?["Name"]), ["avatar"] = Clone(U(ranked[i].user)?["Avatar"]) }, ["prize"] = Clone(p["prize"]) }).ToArray());
                return (JsonNode)o;
            }).ToArray()));
            Get(app, "/api/v2/lottery/winners", r => new JsonArray());
            Get(app, "/api/v2/lottery/{id}", r => S.Catalog["lotteries"].AsArray().FirstOrDefault(l => Int(l["id"]) == r.I("id")) is JsonObject l ? Lottery(l, r.Me) : Err(404, 8004, "Lottery not found"));
            // The lottery with the user's and all tickets counted, as the client's LotteryModel list reads it.
            Get(app, "/api/v2/lottery/{id}/tickets", r => Arr(S.Catalog["lotteries"].AsArray().Where(l => Int(l["id"]) == r.I("id")).Select(l => Lottery((JsonObject)l, r.Me))));
            Get(app, "/api/v2/lottery/{id}/leaderboard", r =>
            {
                var ranked = RankedTickets(r.I("id"));
                int mine = ranked.FindIndex(x => x.user == r.Me);
                return new JsonObject
                {
                    ["lotteryId"] = r.I("id"), ["generatedAt"] = Now,
                    ["top"] = new JsonArray(ranked.Select((x, i) => (JsonNode)new JsonObject { ["rank"] = i + 1, ["ticketAmount"] = x.n,
                        ["user"] = new JsonObject { ["id"] = x.user, ["name"] = Clone(U(x.user)?["Name"]), ["username"] = Clone(U(x.user)?["Username"]), ["avatar"] = Clone(U(x.user)?["Avatar"]) } }).ToArray()),
                    ["me"] = new JsonObject { ["rank"] = mine < 0 ? null : mine + 1, ["ticketAmount"] = mine < 0 ? 0 : ranked[mine].n }
                };
            });

            // ---- bug reports, user reports, support tickets, analytics ----
            Post(app, "/api/v2/bug-reports", r => { var b = (JsonObject)r.B.DeepClone(); b["id"] = S.NextId(); b["userId"] = r.Me; b["createdAt"] = Now; S.Reports.Add(b); return Clone(b); });
            Get(app, "/api/v2/bug-reports", r => Arr(S.Reports.Where(b => Int(b["userId"]) == r.Me && b["categoryId"] != null)));
            Get(app, "/api/v2/user-reports/reasons", r => new JsonArray(S.Catalog["reportReasons"].AsArray().Select(x => (JsonNode)new JsonObject { ["code"] = Clone(x["id"]), ["label"] = Clone(x["title"]) }).ToArray()));
            Post(app, "/api/v2/user-reports", r =>
            {
                var target = Int(r.F("targetUserId") ?? r.F("reportedUserId"));
                bool dup = S.Reports.Any(b => Int(b["userId"]) == r.Me && b["targetUserId"] != null && Int(b["targetUserId"]) == target);
                if (!dup) { var b = (JsonObject)r.B.DeepClone(); b["userId"] = r.Me; b["targetUserId"] = target; S.Reports.Add(b); }
                return new JsonObject { ["success"] = true, ["wasDuplicate"] = dup };
            });
            Post(app, "/api/Ticket/GetAllCategoryTicket", r => Clone(S.Catalog["ticketCategories"]));
            Post(app, "/api/Ticket/PostMessageTicket", r => { var t = (JsonObject)r.B.DeepClone(); t["Id"] = S.NextId(); t["IdUser"] = r.Me; t["CreateDateTime"] = Now; t["replies"] = new JsonArray(); S.Tickets2.Add(t); return Clone(t); });
            Post(app, "/api/Ticket/GetMessagesTicketAdvanced", r => Arr(S.Tickets2.Where(t => Int(t["IdUser"]) == r.Me).Select(t => { var c = (JsonObject)t.DeepClone(); c.Remove("replies"); return c; })));
            Post(app, "/api/Ticket/GetMessageTicketAdvanced", r => Arr(S.Tickets2.Where(t => Int(t["IdUser"]) == r.Me).Select(t => { var c = (JsonObject)t.DeepClone(); c.Remove("replies"); return c; })));
            Post(app, "/api/Ticket/GetReplayTicketAdvanced", r => Arr(S.Tickets2.Where(t => Int(t["IdUser"]) == r.Me && Long(t["Id"]) == Long(r.F("IdMessageTicket") ?? r.F("Id") ?? r.F("ticketId"))).SelectMany(t => t["replies"].AsArray())));
            Post(app, "/api/Ticket/PostReplayTicket", r =>
            {
                var t = S.Tickets2.FirstOrDefault(x => Int(x["IdUser"]) == r.Me && Long(x["Id"]) == Long(r.F("IdMessageTicket") ?? r.F("Id") ?? r.F("ticketId")));
                if (t == null) return Err(404, 9004, "Ticket not found");
                var rep = (JsonObject)r.B.DeepClone(); rep["Id"] = S.NextId(); rep["IdUser"] = r.Me; rep["CreateDateTime"] = Now;
                t["replies"].AsArray().Add(rep);
                return Clone(rep);
            });
            Post(app, "/api/Event", r => { S.Events.Add(r.B); return new JsonObject { ["ok"] = true }; });

            // ---- invites ----
            Get(app, "/api/v2/invites/me", r => Invite(r.Me));
            Get(app, "/api/v2/invites/history", r =>
            {
                var mine = S.Invites.Where(kv => Int(kv.Value["referrerId"]) == r.Me).Select(kv => (JsonNode)new JsonObject { ["userId"] = kv.Key, ["username"] = Clone(U(kv.Key)?["Username"]), ["amount"] = 500, ["createdAt"] = Clone(kv.Value["appliedAt"]), ["claimedAt"] = Clone(kv.Value["claimedAt"]) }).ToList();
                var claimable = mine.Where(x => x["claimedAt"] == null).ToList();
                return new JsonObject { ["claimableSum"] = claimable.Count * 500L, ["claimableHasMore"] = false, ["claimables"] = Arr(claimable), ["history"] = Arr(mine.Where(x => x["claimedAt"] != null)) };
            });
            Post(app, "/api/v2/invites/claim", r =>
            {
                var open = S.Invites.Where(kv => Int(kv.Value["referrerId"]) == r.Me && kv.Value["claimedAt"] == null).ToList();
                foreach (var kv in open) kv.Value["claimedAt"] = Now;
                if (open.Count > 0) S.AddUnit(r.Me, 1, open.Count * 500L);
                return new JsonObject { ["claimedSum"] = open.Count * 500L, ["claimedCount"] = open.Count };
            });
            Post(app, "/api/v2/invites/apply", r =>
            {
                if (S.Invites.ContainsKey(r.Me)) return Err(409, 2032, "A referral code was already applied");
                if (string.Equals(U(r.Me)["ReferralCode"]?.ToString(), r.F("code")?.ToString(), StringComparison.OrdinalIgnoreCase)) return Err(400, 2031, "Own referral code");
                ApplyReferral(r.Me, r.F("code")?.ToString() ?? "");
                return S.Invites.ContainsKey(r.Me) ? new JsonObject { ["ok"] = true } : Err(400, 2030, "Invalid referral code");
            });

            // ---- friends ----
            Get(app, "/api/v2/friends", r => Page(Friends(r.Me).Select(f => Friend(r.Me, f)).Where(f => (r.Q("favoritesOnly") != "true" || f["isFavorite"].GetValue<bool>()) && (r.Q("search") == "" || f["user"]["username"]?.ToString().Contains(r.Q("search"), StringComparison.OrdinalIgnoreCase) == true)), Size(r)));
            Get(app, "/api/v2/friends/requests/incoming", r => Page(S.FriendRequests.Where(x => Int(x["status"]) == 0 && Int(x["toUserId"]) == r.Me).Select(x => (JsonNode)new JsonObject { ["requestId"] = Clone(x["id"]), ["user"] = Base(Int(x["fromUserId"])), ["createdAt"] = Clone(x["createdAt"]) }), Size(r)));
            Get(app, "/api/v2/friends/requests/outgoing", r => Page(S.FriendRequests.Where(x => Int(x["status"]) == 0 && Int(x["fromUserId"]) == r.Me).Select(x => (JsonNode)new JsonObject { ["requestId"] = Clone(x["id"]), ["user"] = Base(Int(x["toUserId"])), ["createdAt"] = Clone(x["createdAt"]) }), Size(r)));
            Get(app, "/api/v2/friends/blocked", r => Page(S.Blocks.Where(b => Int(b["userId"]) == r.Me).Select(b => (JsonNode)new JsonObject { ["id"] = Clone(b["targetUserId"]), ["user"] = Base(Int(b["targetUserId"])), ["blockedAt"] = Clone(b["createdAt"]) }), Size(r)));
            Get(app, "/api/v2/friends/summary", r => new JsonObject { ["friendCount"] = Friends(r.Me).Count(), ["incomingRequestCount"] = S.FriendRequests.Count(x => Int(x["status"]) == 0 && Int(x["toUserId"]) == r.Me), ["favoriteCount"] = Friends(r.Me).Count(f => Friend(r.Me, f)["isFavorite"].GetValue<bool>()) });
            Get(app, "/api/v2/friends/search", r => Page(S.Users.Values.Where(u => Int(u["Id"]) != r.Me && Int(u["typeUser"]) != 2 && r.Q("query") != "" && ((u["Username"]?.ToString() ?? "").Contains(r.Q("query"), StringComparison.OrdinalIgnoreCase) || u["Id"].ToString() == r.Q("query")))
                .Select(u => { int rel = Relationship(r.Me, Int(u["Id"]), out var p); return (JsonNode)new JsonObject { ["user"] = Base(Int(u["Id"])), ["relationship"] = rel, ["pendingRequestId"] = p }; }), Size(r)));
            Get(app, "/api/v2/friends/relationship/{id}", r =>
            {
                if (U(r.I("id")) == null) return Err(404, 2004, "User not found");
                int rel = Relationship(r.Me, r.I("id"), out var p);
                var f = rel == 3 ? Friend(r.Me, r.I("id")) : null;
                return new JsonObject { ["user"] = Base(r.I("id")), ["status"] = rel, ["isFavorite"] = Clone(f?["isFavorite"]), ["isMuted"] = Clone(f?["isMuted"]), ["friendsSince"] = Clone(f?["friendsSince"]), ["pendingRequestId"] = p };
            });
            Post(app, "/api/v2/friends/requests", r =>
            {
                int to = Int(r.F("targetUserId"));
                if (U(to) == null || to == r.Me) return Err(400, 2101, "Unknown user");
                if (Blocked(to, r.Me) || Blocked(r.Me, to)) return Err(409, 2102, "Blocked");
                int rel = Relationship(r.Me, to, out var p);
                if (rel == 3 || rel == 1) return Err(409, 2103, rel == 3 ? "Already friends" : "Request already sent");
                if (rel == 2)
                {
                    var inc = S.FriendRequests.First(x => Long(x["id"]) == p);
                    inc["status"] = 1; inc["respondedAt"] = Now;
                    return new JsonObject { ["autoAccepted"] = true, ["requestId"] = p, ["friend"] = Friend(r.Me, to) };
                }
                long id = S.NextId();
                S.FriendRequests.Add(new JsonObject { ["id"] = id, ["fromUserId"] = r.Me, ["toUserId"] = to, ["status"] = 0, ["createdAt"] = Now });
                return new JsonObject { ["autoAccepted"] = false, ["requestId"] = id };
            });
            Put(app, "/api/v2/friends/requests/{id}", r =>
            {
                var q = S.FriendRequests.FirstOrDefault(x => Long(x["id"]) == r.L("id") && Int(x["toUserId"]) == r.Me && Int(x["status"]) == 0);
                if (q == null) return Err(404, 2104, "Request not found");
                bool accept = string.Equals(r.F("action")?.ToString(), "accept", StringComparison.OrdinalIgnoreCase);
                q["status"] = accept ? 1 : 2; q["respondedAt"] = Now;
                return new JsonObject { ["friend"] = accept ? Friend(r.Me, Int(q["fromUserId"])) : null, ["suggestBlock"] = !accept };
            });
            Del(app, "/api/v2/friends/requests/{id}", r => S.FriendRequests.RemoveAll(x => Long(x["id"]) == r.L("id") && Int(x["fromUserId"]) == r.Me && Int(x["status"]) == 0) > 0 ? new JsonObject { ["ok"] = true } : Err(404, 2104, "Request not found"));
            Del(app, "/api/v2/friends/{id}", r => S.FriendRequests.RemoveAll(x => Int(x["status"]) == 1 && Pair(x, r.Me, r.I("id"))) > 0 ? new JsonObject { ["ok"] = true } : Err(404, 2105, "Not friends"));
            foreach (var flag in new[] { "favorite", "mute" })
                Put(app, "/api/v2/friends/{id}/" + flag, r =>
                {
                    if (!Friends(r.Me).Contains(r.I("id"))) return Err(404, 2105, "Not friends");
                    var f = S.FriendFlags.GetValueOrDefault(r.Me + ":" + r.I("id")) ?? (S.FriendFlags[r.Me + ":" + r.I("id")] = new JsonObject());
                    f[flag == "favorite" ? "isFavorite" : "isMuted"] = r.F("value")?.GetValue<bool>() ?? false;
                    return new JsonObject { ["ok"] = true };
                });
            Post(app, "/api/v2/friends/blocks", r =>
            {
                int to = Int(r.F("targetUserId"));
                if (U(to) == null || to == r.Me) return Err(400, 2101, "Unknown user");
                if (!Blocked(r.Me, to)) S.Blocks.Add(new JsonObject { ["userId"] = r.Me, ["targetUserId"] = to, ["createdAt"] = Now });
                S.FriendRequests.RemoveAll(x => Pair(x, r.Me, to));
                return new JsonObject { ["ok"] = true };
            });
            Del(app, "/api/v2/friends/blocks/{id}", r => S.Blocks.RemoveAll(b => Int(b["userId"]) == r.Me && Int(b["targetUserId"]) == r.I("id")) > 0 ? new JsonObject { ["ok"] = true } : Err(404, 2106, "Not blocked"));

            // ---- conversations ----
            Get(app, "/api/v2/conversations", r => new JsonArray(S.Conversations.Where(c => c.Key > 0 && c.Value["members"].AsArray().Any(m => Int(m) == r.Me)).Select(c => (JsonNode)Conversation(c.Key, r.Me)).ToArray()));
            Post(app, "/api/v2/conversations", r =>
            {
                long id = S.NextId();
                S.Conversations[id] = new JsonObject { ["Id"] = id, ["Name"] = Clone(r.F("name")), ["Description"] = Clone(r.F("description")), ["AvatarPic"] = Clone(r.F("avatarPic")), ["TypeId"] = Int(r.F("typeId")), ["Type"] = "Group", ["UserRole"] = 1, ["RegisterDateTime"] = Now, ["members"] = new JsonArray(r.Me), ["read"] = new JsonObject() };
                S.Messages[id] = new List<JsonObject>();
                return Conversation(id, r.Me);
            });
            Post(app, "/api/v2/conversations/instant", r =>
            {
                int other = Int(r.F("userId"));
                if (U(other) == null) return Err(404, 2004, "User not found");
                if (Blocked(other, r.Me)) return Err(409, 2102, "Blocked");
                var found = S.Conversations.FirstOrDefault(c => c.Key > 0 && c.Value["Type"]?.ToString() == "PrivateChat" && c.Value["members"].AsArray().Select(Int).OrderBy(x => x).SequenceEqual(new[] { r.Me, other }.OrderBy(x => x)));
                if (found.Value != null) return Conversation(found.Key, r.Me);
                long id = S.NextId();
                S.Conversations[id] = new JsonObject { ["Id"] = id, ["Type"] = "PrivateChat", ["TypeId"] = 1, ["GameId"] = Int(r.F("gameId")), ["RoomId"] = Long(r.F("roomId")), ["RegisterDateTime"] = Now, ["members"] = new JsonArray(r.Me, other), ["read"] = new JsonObject() };
                S.Messages[id] = new List<JsonObject>();
                return Conversation(id, r.Me);
            });
            Del(app, "/api/v2/conversations/{id}", r =>
            {
                if (!S.Conversations.TryGetValue(r.L("id"), out var c)) return Err(404, 2020, "Conversation not found");
                var members = c["members"].AsArray();
                var mine = members.FirstOrDefault(m => Int(m) == r.Me);
                if (mine != null) members.Remove(mine);
                bool all = members.Count == 0;
                if (all) { S.Conversations.Remove(r.L("id")); S.Messages.Remove(r.L("id")); }
                foreach (JsonNode m in all ? new JsonArray() : members) Push?.Invoke(Int(m), SocketHub.Message(100112, null, Conversation(r.L("id"), Int(m))));
                return new JsonObject { ["deletedForEveryone"] = all };
            });
            Get(app, "/api/v2/conversations/{id}/messages", r =>
            {
                if (!S.Messages.TryGetValue(r.L("id"), out var list)) return Err(404, 2020, "Conversation not found");
                long before = long.TryParse(r.Q("before"), out var b) && b > 0 ? b : long.MaxValue;
                var older = list.Where(m => Long(m["Id"]) < before).ToList();
                var page = older.Skip(Math.Max(0, older.Count - Size(r))).ToList();
                // Newest first: the client's list holds the newest at index 0 (ChatPageController.LoadMessages).
                return new JsonObject { ["Messages"] = Arr(Enumerable.Reverse(page)), ["NextBeforeId"] = page.Count > 0 ? Long(page[0]["Id"]) : null, ["HasMore"] = older.Count > page.Count };
            });
            Post(app, "/api/v2/conversations/{id}/messages", r => PostMessage(r, r.L("id"), null));
            Put(app, "/api/v2/conversations/{id}/messages/{mid}", r =>
            {
                var m = S.Messages.GetValueOrDefault(r.L("id"))?.FirstOrDefault(x => Long(x["Id"]) == r.L("mid") && Int(x["SenderId"]) == r.Me);
                if (m == null) return Err(404, 7005, "Message not found");
                m["Body"] = Clone(r.F("newBody")); m["ModifiedAt"] = Now;
                PushToMembers(r.L("id"), r.Me, 100102, m);
                return Clone(m);
            });
            Del(app, "/api/v2/conversations/{id}/messages/{mid}", r =>
            {
                var m = S.Messages.GetValueOrDefault(r.L("id"))?.FirstOrDefault(x => Long(x["Id"]) == r.L("mid") && Int(x["SenderId"]) == r.Me);
                if (m == null) return Err(404, 7005, "Message not found");
                m["IsDeleted"] = true;
                PushToMembers(r.L("id"), r.Me, 100102, m);
                return new JsonObject { ["ok"] = true };
            });
            Post(app, "/api/v2/conversations/{id}/messages/{mid}/report", r => { if (S.Messages.GetValueOrDefault(r.L("id"))?.Any(x => Long(x["Id"]) == r.L("mid")) != true) return Err(404, 7005, "Message not found"); S.Reports.Add(new JsonObject { ["userId"] = r.Me, ["conversationId"] = r.L("id"), ["messageId"] = r.L("mid"), ["createdAt"] = Now }); return new JsonObject { ["ok"] = true }; });
            Post(app, "/api/v2/conversations/{id}/read", r =>
            {
                if (!S.Conversations.TryGetValue(r.L("id"), out var c)) return Err(404, 2020, "Conversation not found");
                c["read"][r.Me.ToString()] = S.Messages[r.L("id")].Select(m => Long(m["Id"])).DefaultIfEmpty(0).Max();
                return new JsonObject { ["ok"] = true };
            });
            Get(app, "/api/v2/conversations/{id}/members", r => S.Conversations.TryGetValue(r.L("id"), out var c)
                ? new JsonArray(c["members"].AsArray().Select(m => (JsonNode)new JsonObject { ["UserId"] = Int(m), ["RoleId"] = 1, ["IsRemoved"] = false, ["id"] = m.ToString(), ["username"] = Clone(U(Int(m))?["Username"]), ["avatar"] = Clone(U(Int(m))?["Avatar"]) }).ToArray())
                : Err(404, 2020, "Conversation not found"));
            Post(app, "/api/v2/conversations/{id}/members", r =>
            {
                if (!S.Conversations.TryGetValue(r.L("id"), out var c)) return Err(404, 2020, "Conversation not found");
                int uid = Int(r.F("userId"));
                if (U(uid) == null) return Err(404, 2004, "User not found");
                if (!c["members"].AsArray().Any(m => Int(m) == uid)) c["members"].AsArray().Add(uid);
                return new JsonObject { ["ok"] = true };
            });
            Del(app, "/api/v2/conversations/{id}/members/{uid}", r =>
            {
                if (!S.Conversations.TryGetValue(r.L("id"), out var c)) return Err(404, 2020, "Conversation not found");
                var m = c["members"].AsArray().FirstOrDefault(x => Int(x) == r.I("uid"));
                if (m == null) return Err(404, 7006, "Not a member");
                c["members"].AsArray().Remove(m);
                return new JsonObject { ["ok"] = true };
            });

            // ---- stickers (Stickers.cs) ----
            MapStickers(app);
        }
    }
}
