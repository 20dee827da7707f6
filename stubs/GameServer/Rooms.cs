// The game server's stand-in: rooms in the shapes the client's Room and Present read (the socket's room messages carry
// a list of rooms in objectData[0] and their presents in objectData[1]; GET /api/v2/rooms/me/current one room).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    static class Rooms
    {
        static int Int(JsonNode n) { try { return n == null ? 0 : n.GetValue<int>(); } catch (Exception) { return 0; } }

        /// <summary>The seats a room holds: the highest player count its MaxPlayerNumber bit mask allows (bit n: n players).</summary>
        public static int Capacity(ServerState s, Room r)
        {
            int max = Int(ServerState.Get(r.Info, "MaxPlayerNumber"));
            if (max == 0)
                max = Int(s.Catalog["game"]["RoomConfigDefaults"].AsArray().OfType<JsonObject>().FirstOrDefault(x => Int(x["GameId"]) == r.GameId)?["MaxPlayerNumber"]);
            int n = 0;
            for (int bit = 0; bit < 31; bit++) if ((max & (1 << bit)) != 0) n = bit;
            return Math.Max(1, n);
        }

        /// <summary>The lowest free chair, or 255 when every chair is taken.</summary>
        public static int FreeChair(ServerState s, Room r, int wanted = 255)
        {
            var taken = r.Chairs.Values.ToHashSet();
            if (wanted < Capacity(s, r) && !taken.Contains(wanted)) return wanted;
            for (int c = 0; c < Capacity(s, r); c++) if (!taken.Contains(c)) return c;
            return 255;
        }

        public static void Join(Room r, int userId, int chair)
        {
            if (!r.Members.Contains(userId)) r.Members.Add(userId);
            r.Entered[userId] = DateTime.UtcNow;
            Seat(r, userId, chair);
        }

        public static void Seat(Room r, int userId, int chair)
        {
            r.Chairs[userId] = chair;
            if (chair == 255) { r.Seated.Remove(userId); r.Ready.Remove(userId); }
            else r.Seated.Add(userId);
        }

        public static JsonObject Json(ServerState s, Room r, bool withPresents)
        {
            var o = (JsonObject)(r.Info ?? new JsonObject()).DeepClone();
            o.Remove("Presents"); o.Remove("CreatorUser");
            o["Id"] = r.Id; o["GameId"] = r.GameId; o["CreatorUserId"] = r.OwnerId; o["AdminUserId"] = r.OwnerId;
            o["CreateRoomDateTime"] = r.Created.ToString("o"); o["StartGameDateTime"] = r.StartedAt?.ToString("o");
            o["CloseRoomDateTime"] = null;
            o["StarterChairNum"] ??= r.Chairs.GetValueOrDefault(r.OwnerId);
            o["SeatCounter"] = r.Seated.Count; o["ReadyCounter"] = r.Ready.Count;
            if (withPresents) o["Presents"] = Presents(s, r);
            return o;
        }

        public static JsonObject Present(ServerState s, Room r, int m) => new JsonObject
        {
            ["Id"] = r.Id * 100L + r.Members.IndexOf(m) + 1, ["RoomId"] = r.Id, ["UserId"] = m, ["ChairNumber"] = r.Chairs.GetValueOrDefault(m, 255),
            ["IsSeat"] = r.Seated.Contains(m), ["IsReady"] = r.Ready.Contains(m), ["EnterRoomDateTime"] = r.Entered.GetValueOrDefault(m, r.Created).ToString("o"),
            ["ExitRoomDateTime"] = null, ["user"] = s.Users.TryGetValue(m, out var u) ? u.DeepClone() : null
        };

        public static JsonArray Presents(ServerState s, Room r) => new JsonArray(r.Members.Concat(r.Viewers).Select(m => (JsonNode)Present(s, r, m)).ToArray());

        /// <summary>A room message's data: the rooms, then all their presents.</summary>
        public static object[] Data(ServerState s, IEnumerable<Room> rooms) =>
            new object[] { new JsonArray(rooms.Select(r => (JsonNode)Json(s, r, false)).ToArray()), new JsonArray(rooms.SelectMany(r => r.Members.Concat(r.Viewers).Distinct().Select(m => (JsonNode)Present(s, r, m))).ToArray()) };

        /// <summary>GET /api/v2/rooms/me/current: whether the user sits in a room, its phase ("waiting", "playing"), the room and the user's present.</summary>
        public static JsonObject Current(ServerState s, int userId)
        {
            var room = s.Rooms.Values.FirstOrDefault(x => x.Members.Contains(userId));
            return room == null ? new JsonObject { ["InRoom"] = false } : new JsonObject
            {
                ["InRoom"] = true, ["Phase"] = room.Started ? "playing" : "waiting", ["Room"] = Json(s, room, true), ["Present"] = Present(s, room, userId)
            };
        }
    }
}
