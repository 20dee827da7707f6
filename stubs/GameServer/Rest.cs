// The game server's stand-in: the REST routes the client calls (ApiRoutes and the literal routes of the *Api
// classes), answered from ServerState in the shapes the client's DTOs read; errors as {status,title,code,msg,traceId}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GameServer
{
    /// <summary>One request: the caller (0 without auth), its JSON body, route values and query.</summary>
    sealed class Req
    {
        public HttpContext Ctx;
        public int Me;
        public JsonNode Body;
        public string Bearer;
        public JsonObject B => Body as JsonObject ?? new JsonObject();
        public long L(string key) => long.TryParse(Ctx.Request.RouteValues[key]?.ToString(), out var v) ? v : 0;
        public int I(string key) => (int)L(key);
        public string Q(string key) => Ctx.Request.Query[key].ToString();
        public JsonNode F(string name) => ServerState.Get(B, name);
    }

    static partial class Rest
    {
        static ServerState S;
        static string Now => S.UtcNow.ToString("o");

        static IResult Json(JsonNode n, int status = 200) => Results.Text(n?.ToJsonString(ServerState.Wire) ?? "null", "application/json", Encoding.UTF8, status);

        public static IResult Err(int status, int code, string msg) => Json(new JsonObject
        {
            ["status"] = status, ["title"] = status == 401 ? "Unauthorized" : status == 404 ? "Not Found" : status == 409 ? "Conflict" : "Bad Request",
            ["code"] = code, ["msg"] = msg, ["traceId"] = Guid.NewGuid().ToString("N"), ["issues"] = new JsonArray()
        }, status);

        static string BearerOf(HttpContext c)
        {
            var h = c.Request.Headers.Authorization.ToString();
            return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
        }

        /// <summary>Maps a route; with auth, a missing, unknown or expired access token gets 401.</summary>
        static void On(WebApplication app, string verb, string pattern, Func<Req, object> handler, bool auth = true)
        {
            app.MapMethods(pattern, new[] { verb }, async (HttpContext c) =>
            {
                var r = new Req { Ctx = c, Bearer = BearerOf(c) };
                if (auth)
                {
                    r.Me = S.UserOf(r.Bearer);
                    if (r.Me == 0)
                    {
                        bool known;
                        lock (S.Gate) known = r.Bearer != null && S.AccessTokens.ContainsKey(r.Bearer);
                        return known ? Err(401, 1002, "Access token expired") : Err(401, 1001, "Authentication required");
                    }
                }
                string text = await new StreamReader(c.Request.Body).ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(text) && (c.Request.ContentType ?? "").Contains("json"))
                    try { r.Body = JsonNode.Parse(text); } catch (Exception) { return Err(400, 1000, "Malformed JSON body"); }
                object res;
                lock (S.Gate) res = handler(r);
                return res as IResult ?? Json(res as JsonNode);
            });
        }

        static void Get(WebApplication a, string p, Func<Req, object> h, bool auth = true) => On(a, "GET", p, h, auth);
        static void Post(WebApplication a, string p, Func<Req, object> h, bool auth = true) => On(a, "POST", p, h, auth);
        static void Put(WebApplication a, string p, Func<Req, object> h, bool auth = true) => On(a, "PUT", p, h, auth);
        static void Del(WebApplication a, string p, Func<Req, object> h, bool auth = true) => On(a, "DELETE", p, h, auth);

        static JsonNode Clone(JsonNode n) => n?.DeepClone();
        static JsonArray Arr(IEnumerable<JsonNode> items) => new JsonArray(items.Select(i => i?.DeepClone()).ToArray());
        static int Int(JsonNode n) { try { return n == null ? 0 : n.GetValue<int>(); } catch (Exception) { return int.TryParse(n?.ToString(), out var v) ? v : 0; } }
        static long Long(JsonNode n) { try { return n == null ? 0 : n.GetValue<long>(); } catch (Exception) { return long.TryParse(n?.ToString(), out var v) ? v : 0; } }
        static JsonArray Of(Dictionary<int, JsonArray> d, int id) => d.TryGetValue(id, out var a) ? a : d[id] = new JsonArray();

        /// <summary>LoginResponseV2 for a user, with a new token pair.</summary>
        static JsonObject Login(int userId, bool isNew)
        {
            var s = S.Issue(userId);
            return new JsonObject
            {
                ["userId"] = userId, ["accessToken"] = s.Access, ["accessTokenExpiration"] = s.AccessExpires.ToString("o"),
                ["refreshToken"] = s.Refresh, ["refreshTokenExpiration"] = s.RefreshExpires.ToString("o"),
                ["user"] = Clone(S.Users[userId]), ["canEnterReferralCode"] = isNew && S.Invites.GetValueOrDefault(userId)?["referrerId"] == null
            };
        }

        public static void Map(WebApplication app, ServerState state)
        {
            S = state;
            MapBoot(app);
            MapMore(app);
            MapGoftino(app);
            app.MapFallback((HttpContext c) => Err(404, 4040, "No route " + c.Request.Method + " " + c.Request.Path));
        }

        /// <summary>What the boot chain calls, in its order.</summary>
        static void MapBoot(WebApplication app)
        {
            Get(app, "/api/v2/tools/ping", r => new JsonObject { ["pong"] = true, ["utcNow"] = Now }, false);
            Get(app, "/api/v2/release", r => new JsonArray(Clone(S.Release)), false);
            Post(app, "/api/v2/auth/authenticate", r =>
            {
                var guid = r.F("deviceGuid")?.ToString();
                if (string.IsNullOrWhiteSpace(guid)) return Err(400, 1100, "deviceGuid is required");
                bool isNew = !S.Devices.TryGetValue(guid, out var id);
                var u = isNew ? S.NewUser(guid) : S.Users[id];
                if (r.F("bundleVersionCode") is JsonNode bv) u["BundleVersionCode"] = Clone(bv);
                var code = r.F("referralCode")?.ToString();
                if (isNew && !string.IsNullOrEmpty(code)) ApplyReferral(u["Id"].GetValue<int>(), code);
                return Login(u["Id"].GetValue<int>(), isNew);
            }, false);
            Post(app, "/api/v2/auth/refresh", r =>
            {
                if (r.Bearer == null || !S.RefreshTokens.TryGetValue(r.Bearer, out var old) || old.RefreshExpires <= DateTime.UtcNow)
                    return Err(401, 1003, "Refresh token is invalid or expired");
                S.RefreshTokens.Remove(r.Bearer);
                return Login(old.UserId, false);
            }, false);
            Get(app, "/api/v2/users/me", r => Me(r.Me));
            Get(app, "/api/v2/notifications/schedule", r => Clone(S.Catalog["notifications"]));
            Get(app, "/api/v2/tools/utc-now", r => new JsonObject { ["UtcNow"] = Now }, false);
            Get(app, "/api/v2/tools/now", r => new JsonObject { ["UtcNow"] = Now, ["Now"] = S.UtcNow.ToLocalTime().ToString("o") }, false);
            Get(app, "/api/v2/bots", r => Arr(S.Catalog["bots"].AsArray().Where(b => b["IsEnable"]?.GetValue<bool>() != false)));
            Get(app, "/api/v2/users/{id}/game-levels", r => S.Users.ContainsKey(r.I("id")) ? Clone(Of(S.GameLevels, r.I("id"))) : Err(404, 2004, "User not found"));
            Get(app, "/api/v2/market/config", r => Clone(S.Catalog["market"]));
            Get(app, "/api/v2/market/me/wallet", r => { AddSpins(r.Me); return Clone(Of(S.Wallets, r.Me)); });
            Get(app, "/api/v2/lottery/detailed", r => Arr(S.Catalog["lotteries"].AsArray().Select(l => Lottery((JsonObject)l, r.Me))));
            Get(app, "/api/v2/game/config", r => Clone(S.Catalog["game"]), false);
            Get(app, "/api/v2/chest/config", r => Clone(S.Catalog["chest"]), false);
            Get(app, "/api/v2/spinner/config", r => Clone(S.Catalog["spinner"]), false);
            Get(app, "/api/v2/video-ad/config", r => Clone(S.Catalog["videoAd"]), false);
            Get(app, "/api/v2/bug-reports/config", r => Clone(S.Catalog["report"]), false);
            Get(app, "/api/v2/inbox", r => Clone(Of(S.Inbox, r.Me)));
            Get(app, "/api/v2/inbox/{id}", r =>
            {
                var item = Of(S.Inbox, r.Me).OfType<JsonObject>().FirstOrDefault(i => Long(i["id"]) == r.L("id"));
                if (item == null) return Err(404, 6004, "Inbox item not found");
                item["isRead"] = true;
                return Clone(item);
            });
        }

        static JsonNode Me(int id)
        {
            var u = (JsonObject)S.Users[id].DeepClone();
            u["UserGameLevel"] = Clone(Of(S.GameLevels, id));
            foreach (var w in Of(S.Wallets, id).OfType<JsonObject>())
            {
                if (Int(w["IdMainUnit"]) == 1) u["UserCoin"] = Clone(w["Amount"]);
                if (Int(w["IdMainUnit"]) == 2) u["UserGem"] = Clone(w["Amount"]);
            }
            return u;
        }

        static JsonNode Lottery(JsonObject l, int me)
        {
            var o = (JsonObject)l.DeepClone();
            int id = Int(l["id"]);
            var all = S.Tickets.Values.SelectMany(t => t.OfType<JsonObject>()).Where(t => Int(t["lotteryId"]) == id).ToList();
            o["ticketsTotal"] = all.Count;
            o["ticketsUser"] = all.Count(t => Int(t["userId"]) == me);
            foreach (JsonObject p in o["prizes"]?.AsArray() ?? new JsonArray()) p["isUnlock"] = all.Count >= Int(p["ticketRequired"]);
            return o;
        }

        static void ApplyReferral(int userId, string code)
        {
            var referrer = S.Users.Values.FirstOrDefault(u => string.Equals(u["ReferralCode"]?.ToString(), code, StringComparison.OrdinalIgnoreCase));
            if (referrer == null || Int(referrer["Id"]) == userId) return;
            S.Invites[userId] = new JsonObject { ["referrerId"] = Int(referrer["Id"]), ["appliedAt"] = Now };
        }
    }
}
