// The game server's stand-in: the socket /Echo in the client's own protocol. Auth from the objectForSend query
// (todo 1 reply), acks (receivedDateTime + the echoed requestIndex and sendDateTime) for every client message with
// requestIndex > 0, resends de-duplicated, the server's own messages sent reliably (an index, resent until acked),
// app-level ping (todo 3) answered, rooms (create/join/seat/ready/leave/quick match) and relay of a room member's
// game and chat messages to the other members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    sealed class Conn
    {
        public int UserId;
        public WebSocket Ws;
        public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);

        public async Task SendAsync(string json)
        {
            await SendLock.WaitAsync();
            try { if (Ws.State == WebSocketState.Open) await Ws.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
            finally { SendLock.Release(); }
        }
    }

    /// <summary>What the server knows of one user's socket: the live connection, what it received, the
    /// server's messages not yet acked, the client messages already seen.</summary>
    sealed class Link
    {
        public Conn Current;
        public readonly List<string> Received = new List<string>();
        public readonly SortedDictionary<int, (JsonObject Msg, DateTime LastSent)> Pending = new SortedDictionary<int, (JsonObject, DateTime)>();
        public readonly HashSet<string> Seen = new HashSet<string>();
        public int NextIndex = 1;
    }

    sealed class SocketHub
    {
        const int ResendMs = 1500;
        readonly ServerState _state;
        readonly Dictionary<int, Link> _links = new Dictionary<int, Link>();
        readonly object _gate = new object();
        long _lastTicks;

        public SocketHub(ServerState state)
        {
            _state = state;
            _ = ResendLoop();
        }

        Link LinkOf(int userId) { lock (_gate) return _links.TryGetValue(userId, out var l) ? l : _links[userId] = new Link(); }

        public bool IsConnected(int userId) { lock (_gate) return _links.TryGetValue(userId, out var l) && l.Current != null && l.Current.Ws.State == WebSocketState.Open; }

        public IReadOnlyList<string> Received(int userId) { var l = LinkOf(userId); lock (_gate) return l.Received.ToList(); }

        /// <summary>A distinct UTC send time per message: the client de-duplicates on index + send time.</summary>
        string Now()
        {
            lock (_gate)
            {
                long t = Math.Max(DateTime.UtcNow.Ticks, _lastTicks + 1);
                _lastTicks = t;
                return new DateTime(t, DateTimeKind.Utc).ToString("o");
            }
        }

        public static JsonObject Message(int todo, int[] state, params object[] data) => new JsonObject
        {
            ["state"] = new JsonArray((state ?? new int[0]).Select(s => (JsonNode)s).ToArray()),
            ["todo"] = todo,
            ["objectDataType"] = new JsonArray(data.Select(d => (JsonNode)(d is JsonNode ? "JObject" : d?.GetType().Name ?? "String")).ToArray()),
            ["objectData"] = new JsonArray(data.Select(d => (JsonNode)(d is string s ? s : d is JsonNode n ? n.ToJsonString(ServerState.Wire) : d?.ToString())).ToArray()),
            ["response"] = null, ["receivedDateTime"] = null, ["requestIndex"] = 0
        };

        /// <summary>A server message to a user, reliable: it gets an index and is resent until the client acks it.</summary>
        public async Task SendAsync(int userId, JsonObject msg)
        {
            var link = LinkOf(userId);
            Conn conn;
            lock (_gate)
            {
                msg["requestIndex"] = link.NextIndex++;
                msg["sendDateTime"] = Now();
                msg["receivedDateTime"] = null;
                link.Pending[msg["requestIndex"].GetValue<int>()] = (msg, DateTime.UtcNow);
                conn = link.Current;
            }
            if (conn != null) await conn.SendAsync(msg.ToJsonString(ServerState.Wire));
        }

        async Task ResendLoop()
        {
            while (true)
            {
                await Task.Delay(ResendMs / 3);
                var due = new List<(Conn, string)>();
                lock (_gate)
                    foreach (var l in _links.Values.Where(l => l.Current != null))
                        foreach (var k in l.Pending.Keys.ToList())
                            if ((DateTime.UtcNow - l.Pending[k].LastSent).TotalMilliseconds >= ResendMs)
                            {
                                due.Add((l.Current, l.Pending[k].Msg.ToJsonString(ServerState.Wire)));
                                l.Pending[k] = (l.Pending[k].Msg, DateTime.UtcNow);
                            }
                foreach (var (c, json) in due) await c.SendAsync(json);
            }
        }

        public void DropConnections()
        {
            List<Conn> all;
            lock (_gate) all = _links.Values.Where(l => l.Current != null).Select(l => l.Current).ToList();
            foreach (var c in all)
                try { c.Ws.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "Server dropped the connection", CancellationToken.None).Wait(1000); c.Ws.Abort(); }
                catch (Exception) { }
        }

        /// <summary>GET /Echo?objectForSend=...: the auth envelope's first data item is the access token.</summary>
        public async Task Accept(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
            string token = null;
            try { token = JsonNode.Parse(ctx.Request.Query["objectForSend"].ToString())?["objectData"]?[0]?.GetValue<string>(); }
            catch (Exception) { }
            int userId = _state.UserOf(token);
            var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            var conn = new Conn { UserId = userId, Ws = ws };
            if (userId == 0)
            {
                bool expired;
                lock (_state.Gate) expired = token != null && _state.AccessTokens.ContainsKey(token);
                string reason = expired ? "TokenExpired" : "InvalidToken";
                var fail = Message(1, new[] { 1 }, reason);
                fail["sendDateTime"] = Now();
                fail["response"] = new JsonObject { ["id"] = 401, ["title"] = reason, ["description"] = expired ? "The access token has expired" : "Unknown access token" };
                await conn.SendAsync(fail.ToJsonString(ServerState.Wire));
                await Task.Delay(200);
                try { await ws.CloseAsync((WebSocketCloseStatus)4001, reason, CancellationToken.None); } catch (Exception) { }
                return;
            }
            var link = LinkOf(userId);
            Conn old;
            lock (_gate) { old = link.Current; link.Current = conn; }
            if (old != null) try { old.Ws.Abort(); } catch (Exception) { }
            lock (_state.Gate) if (_state.Users.TryGetValue(userId, out var u)) u["IsOnline"] = true;
            var ok = Message(1, new[] { 1 }, userId);
            ok["sendDateTime"] = Now();
            ok["response"] = new JsonObject { ["id"] = 200, ["title"] = "Authenticated", ["description"] = "" };
            await conn.SendAsync(ok.ToJsonString(ServerState.Wire));
            // Messages that waited for this user (sent while offline or not acked before a drop) go out again.
            List<string> pending;
            lock (_gate) pending = link.Pending.Values.Select(p => p.Msg.ToJsonString(ServerState.Wire)).ToList();
            foreach (var p in pending) await conn.SendAsync(p);
            Console.WriteLine($"[socket] user {userId} connected");
            try { await ReceiveLoop(conn, link); }
            catch (Exception) { }
            finally
            {
                lock (_gate) if (link.Current == conn) link.Current = null;
                lock (_state.Gate) if (_state.Users.TryGetValue(userId, out var u)) { u["IsOnline"] = false; u["LastOnlineDateTime"] = DateTime.UtcNow.ToString("o"); }
                Console.WriteLine($"[socket] user {userId} disconnected");
            }
        }

        async Task ReceiveLoop(Conn conn, Link link)
        {
            var buf = new byte[64 * 1024];
            var sb = new StringBuilder();
            while (conn.Ws.State == WebSocketState.Open)
            {
                var r = await conn.Ws.ReceiveAsync(buf, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) { try { await conn.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch (Exception) { } return; }
                sb.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
                if (!r.EndOfMessage) continue;
                string text = sb.ToString();
                sb.Clear();
                JsonObject msg;
                try { msg = JsonNode.Parse(text) as JsonObject; } catch (Exception) { continue; }
                if (msg != null) await OnMessage(conn, link, msg, text);
            }
        }

        static int Int(JsonNode n) { try { return n == null ? 0 : n.GetValue<int>(); } catch (Exception) { return 0; } }

        async Task OnMessage(Conn conn, Link link, JsonObject msg, string text)
        {
            int index = Int(msg["requestIndex"]), todo = Int(msg["todo"]);
            // An ack of one of the server's messages.
            if (msg["receivedDateTime"] != null)
            {
                lock (_gate) link.Pending.Remove(index);
                return;
            }
            if (todo == 3)
            {
                var pong = Message(3, null);
                pong["sendDateTime"] = Now();
                await conn.SendAsync(pong.ToJsonString(ServerState.Wire));
                return;
            }
            bool duplicate = false;
            if (index > 0)
            {
                var ack = new JsonObject { ["state"] = null, ["todo"] = todo, ["sendDateTime"] = msg["sendDateTime"]?.DeepClone(), ["objectDataType"] = new JsonArray(), ["objectData"] = new JsonArray(), ["response"] = null, ["receivedDateTime"] = DateTime.UtcNow.ToString("o"), ["requestIndex"] = index };
                await conn.SendAsync(ack.ToJsonString(ServerState.Wire));
                lock (_gate) duplicate = !link.Seen.Add(index + "_" + msg["sendDateTime"]?.ToJsonString(ServerState.Wire));
            }
            if (duplicate) return;
            lock (_gate) link.Received.Add(text);
            var outgoing = new List<(int, JsonObject)>();
            lock (_state.Gate) Handle(conn.UserId, todo, msg, outgoing);
            foreach (var (uid, m) in outgoing) await SendAsync(uid, m);
        }

        // ---------- rooms and relay ----------

        static JsonObject Data(JsonObject msg, int i = 0)
        {
            try { return msg["objectData"] is JsonArray a && a.Count > i ? JsonNode.Parse(a[i]?.GetValue<string>() ?? "null") as JsonObject : null; } catch (Exception) { return null; }
        }

        static int[] States(JsonObject msg) => msg["state"] is JsonArray a ? a.Select(Int).ToArray() : new int[0];

        Room RoomOf(int userId) => _state.Rooms.Values.FirstOrDefault(r => r.Members.Contains(userId) || r.Viewers.Contains(userId));

        void ToRoom(Room r, int todo, int[] state, List<(int, JsonObject)> outgoing, int except = 0)
        {
            foreach (var m in r.Members.Concat(r.Viewers).Where(m => m != except).Distinct())
                outgoing.Add((m, Message(todo, state, Rooms.Data(_state, new[] { r }))));
        }

        static JsonObject Reply(int todo, int[] state, int id, string title, params object[] data)
        {
            var m = Message(todo, state, data);
            m["response"] = new JsonObject { ["id"] = id, ["title"] = title };
            return m;
        }

        void Leave(int userId, List<(int, JsonObject)> outgoing, int[] state)
        {
            var r = RoomOf(userId);
            if (r == null) return;
            r.Members.Remove(userId); r.Viewers.Remove(userId); r.Ready.Remove(userId); r.Seated.Remove(userId); r.Chairs.Remove(userId);
            if (!r.Members.Any(m => !IsBot(m))) _state.Rooms.Remove(r.Id);
            else { if (r.OwnerId == userId) r.OwnerId = r.Members.First(m => !IsBot(m)); ToRoom(r, 173, state, outgoing); }
        }

        bool IsBot(int userId) => _state.Users.TryGetValue(userId, out var u) && Int(u["typeUser"]) == 2;

        /// <summary>A room starts once every chair is taken by a ready player (a quick match's players are ready as they sit).</summary>
        void TryStart(Room r, int[] state, List<(int, JsonObject)> outgoing)
        {
            if (r.Started || r.Seated.Count < Rooms.Capacity(_state, r) || !r.Seated.All(r.Ready.Contains)) return;
            r.Started = true;
            r.StartedAt = DateTime.UtcNow;
            r.Info["StarterUserId"] = r.OwnerId;
            r.Info["StarterChairNum"] = r.Chairs.GetValueOrDefault(r.OwnerId);
            ToRoom(r, 159, state, outgoing);
        }

        /// <summary>The price of the room's chest in its main unit, and whether the user's wallet holds it.</summary>
        bool CanPay(int userId, JsonObject room)
        {
            var chest = _state.Catalog["chest"]["Chests"].AsArray().OfType<JsonObject>().FirstOrDefault(c => Int(c["Id"]) == Int(SafeGet(room, "ChestId")));
            if (chest == null) return true;
            var row = _state.Wallets.GetValueOrDefault(userId)?.OfType<JsonObject>().FirstOrDefault(w => Int(w["IdMainUnit"]) == Int(chest["IdMainUnit"]));
            return row != null && row["Amount"].GetValue<long>() >= Int(chest["Price"]);
        }

        /// <summary>Room requests (todo 112-218), the room chat (100101) and relay of stickers (35) and game messages (1000-99999).</summary>
        void Handle(int userId, int todo, JsonObject msg, List<(int, JsonObject)> outgoing)
        {
            var state = States(msg);
            var room = RoomOf(userId);
            var body = Data(msg);
            switch (todo)
            {
                case 151: // CreateRoom: the creator enters standing (the client's present says so)
                case 161: // QuickMatchRequest: sit in an open quick-match room of the game, or open one
                    {
                        if (todo == 161 && !CanPay(userId, body)) { outgoing.Add((userId, Reply(161, state, 400, "Not Enough Coin"))); break; }
                        Leave(userId, outgoing, state);
                        int gameId = Int(SafeGet(body, "GameId"));
                        Room r = todo == 161 ? _state.Rooms.Values.FirstOrDefault(x => x.GameId == gameId && !x.Started && SafeGet(x.Info, "IsQuickMatch")?.ToString() == "true" && x.Seated.Count < Rooms.Capacity(_state, x)) : null;
                        if (r == null)
                        {
                            r = new Room { Id = (int)_state.NextId(), GameId = gameId, OwnerId = userId, Info = body ?? new JsonObject() };
                            r.Info["IsQuickMatch"] = todo == 161;
                            _state.Rooms[r.Id] = r;
                        }
                        Rooms.Join(r, userId, todo == 161 ? Rooms.FreeChair(_state, r) : 255);
                        if (todo == 161) { r.Ready.Add(userId); outgoing.Add((userId, Reply(161, state, 200, "OK"))); }
                        ToRoom(r, todo == 161 ? 153 : 151, state, outgoing);
                        TryStart(r, state, outgoing);
                        break;
                    }
                case 153: // CreatePresent: join a room by id, standing
                    {
                        int roomId = Int(SafeGet(body, "RoomId") ?? SafeGet(body, "IdRoom") ?? SafeGet(body, "Id"));
                        if (!_state.Rooms.TryGetValue(roomId, out var r) || r.Started) { outgoing.Add((userId, Reply(todo, state, 400, "RoomNotFound"))); break; }
                        if (room != r) Leave(userId, outgoing, state);
                        r.Viewers.Remove(userId);
                        if (!r.Members.Contains(userId)) Rooms.Join(r, userId, 255);
                        ToRoom(r, 153, state, outgoing);
                        break;
                    }
                case 155: case 156: case 157: case 158: // seat / stand up (the admin stands up the member the present names) / ready / not ready
                    if (room == null) { outgoing.Add((userId, Reply(todo, state, 400, "NotInRoom"))); break; }
                    if (todo == 155) Rooms.Seat(room, userId, Rooms.FreeChair(_state, room, Int(SafeGet(body, "ChairNumber"))));
                    if (todo == 156) Rooms.Seat(room, room.OwnerId == userId && room.Members.Contains(Int(SafeGet(body, "UserId"))) ? Int(SafeGet(body, "UserId")) : userId, 255);
                    if (todo == 157 && room.Seated.Contains(userId)) room.Ready.Add(userId);
                    if (todo == 158) room.Ready.Remove(userId);
                    ToRoom(room, todo, state, outgoing);
                    TryStart(room, state, outgoing);
                    break;
                case 162: // CancelQuickMatchRequest
                case 173: // PeresentExitRoom
                    Leave(userId, outgoing, state);
                    outgoing.Add((userId, Reply(todo, state, 200, "Left", Rooms.Data(_state, new Room[0]))));
                    break;
                case 163: // EnterViewerPresent: watch a running game
                    {
                        int roomId = Int(SafeGet(body, "RoomId") ?? SafeGet(body, "IdRoom") ?? SafeGet(body, "Id"));
                        if (!_state.Rooms.TryGetValue(roomId, out var r)) { outgoing.Add((userId, Reply(todo, state, 400, "RoomNotFound"))); break; }
                        r.Viewers.Add(userId);
                        outgoing.Add((userId, Reply(163, state, 200, "OK", new JsonArray(Rooms.Json(_state, r, true)), Rooms.Presents(_state, r))));
                        ToRoom(r, 163, state, outgoing, userId);
                        break;
                    }
                case 164: // ExitViewerPresent
                    if (room != null) { room.Viewers.Remove(userId); ToRoom(room, 164, state, outgoing); }
                    outgoing.Add((userId, Reply(todo, state, 200, "Left")));
                    break;
                case 180: case 182: // AdminSitRobot (the present names the bot user and chair; another free bot if that one sits) / FillFullRobot: bots take the free chairs
                    if (room == null || room.OwnerId != userId) break;
                    int asked = Int(SafeGet(body, "UserId"));
                    foreach (JsonObject bot in _state.Catalog["bots"].AsArray().OfType<JsonObject>().OrderBy(b => Int(b["UserId"]) != asked))
                    {
                        int bid = bot["UserId"].GetValue<int>(), chair = Rooms.FreeChair(_state, room, todo == 180 ? Int(SafeGet(body, "ChairNumber")) : 255);
                        if (chair == 255) break;
                        if (room.Members.Contains(bid)) continue;
                        Rooms.Join(room, bid, chair); room.Ready.Add(bid);
                        if (todo == 180) break;
                    }
                    ToRoom(room, todo, state, outgoing);
                    TryStart(room, state, outgoing);
                    break;
                case 181: // AdminGetUpRobot (the present names the bot user, else the last bot)
                    if (room == null || room.OwnerId != userId) break;
                    int named = Int(SafeGet(body, "UserId"));
                    var botId = room.Members.LastOrDefault(m => IsBot(m) && (named == 0 || m == named));
                    if (botId != 0) { room.Members.Remove(botId); room.Seated.Remove(botId); room.Ready.Remove(botId); room.Chairs.Remove(botId); }
                    ToRoom(room, todo, state, outgoing);
                    break;
                case 111: case 112: case 120: // a game's open rooms (111, 112) or running rooms (120): the state's hundreds name the game (SocketController's table)
                    {
                        int h = state.Length > 0 ? state[0] / 100 : 0;
                        int gameId = h == 12 ? 1 : h == 14 ? 9 : h == 16 ? 3 : h == 18 ? 5 : h == 20 ? 7 : h == 22 ? 11 : 13 + h - 24;
                        var list = _state.Rooms.Values.Where(x => x.GameId == gameId && x.Started == (todo == 120) && SafeGet(x.Info, "IsPrivate")?.ToString() != "true").ToList();
                        outgoing.Add((userId, Message(todo, state, Rooms.Data(_state, list))));
                        break;
                    }
                case 118: case 218: // a room by id, or the running room the user plays in
                    {
                        var r = room;
                        int roomId = Int(SafeGet(body, "Id") ?? SafeGet(body, "RoomId"));
                        if (roomId != 0) _state.Rooms.TryGetValue(roomId, out r);
                        if (todo == 218 && r == null) r = _state.Rooms.Values.FirstOrDefault(x => x.Started && x.Members.Contains(userId));
                        outgoing.Add((userId, r != null ? Message(todo, state, Rooms.Data(_state, new[] { r })) : Reply(todo, state, 400, "RoomNotFound")));
                        break;
                    }
                case 520: // GetVoiceJoinInfo: a room member gets the voice room's address and grants (reply 521, VoiceJoinInfo)
                    {
                        int roomId = Int(SafeGet(body, "roomId") ?? SafeGet(body, "RoomId"));
                        if (room == null || room.Id != roomId) { outgoing.Add((userId, Reply(521, state, 403, "NotInRoom", new JsonObject { ["error"] = "not a member of the room", ["code"] = 403 }))); break; }
                        outgoing.Add((userId, Reply(521, state, 200, "OK", new JsonObject
                        {
                            ["url"] = "ws://127.0.0.1:7880", ["roomName"] = "room-" + room.Id, ["token"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                            ["identity"] = userId.ToString(), ["canPublish"] = room.Seated.Contains(userId), ["canSubscribe"] = true, ["iceServers"] = new JsonArray()
                        })));
                        break;
                    }
                case 522: // LeaveVoiceRoom
                    break;
                case 100101: // AddMessage: the room's conversation keeps the chat line with its id, and every member gets it, the sender too
                    if (room != null && body != null)
                    {
                        long conv = -room.Id;
                        if (!_state.Messages.ContainsKey(conv)) { _state.Conversations[conv] = new JsonObject { ["Id"] = conv, ["Name"] = "Room " + room.Id, ["Type"] = "Room", ["TypeId"] = 3, ["RoomId"] = room.Id, ["members"] = new JsonArray(), ["read"] = new JsonObject() }; _state.Messages[conv] = new List<JsonObject>(); }
                        body["Id"] = _state.NextId(); body["ConversationId"] = conv; body["SenderId"] = userId; body["SentAt"] = DateTime.UtcNow;
                        body["SenderName"] = _state.Users.TryGetValue(userId, out var sender) ? sender["Username"]?.DeepClone() : null;
                        _state.Messages[conv].Add(body);
                        foreach (var m in room.Members.Concat(room.Viewers).Distinct()) outgoing.Add((m, Message(100101, state, body.DeepClone())));
                    }
                    break;
                default:
                    // Stickers, stream signalling and game messages go to the other members of the sender's room.
                    if (room != null && (todo == 35 || (todo >= 500 && todo < 600) || (todo >= 1000 && todo < 100000)))
                        foreach (var m in room.Members.Concat(room.Viewers).Where(m => m != userId).Distinct())
                        {
                            var copy = (JsonObject)msg.DeepClone();
                            copy["response"] = new JsonObject { ["id"] = userId, ["title"] = "FromUser", ["user"] = _state.Users.TryGetValue(userId, out var u) ? u.DeepClone() : null };
                            outgoing.Add((m, copy));
                        }
                    break;
            }
        }

        static JsonNode SafeGet(JsonObject o, string name) => ServerState.Get(o, name);
    }
}
