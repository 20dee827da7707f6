// The support-chat service's stand-in (Goftino's REST API, /v1/...): chats created, messages kept and read back,
// served beside the game server's routes; the client reaches it through the engine stand-in's host setting
// (UnityWebRequest.HostRedirects), its own addresses unchanged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    static partial class Rest
    {
        /// <summary>The chats by id: {chat_id, user_id, messages:[{message_id, sender:{from,id}, date, content, type, is_seen}]}.</summary>
        public static readonly Dictionary<string, JsonObject> GoftinoChats = new Dictionary<string, JsonObject>();

        static JsonObject GoftinoMessage(JsonObject chat, string from, string content)
        {
            var m = new JsonObject
            {
                ["message_id"] = S.NextId().ToString(), ["sender"] = new JsonObject { ["from"] = from, ["id"] = from == "user" ? Clone(chat["user_id"]) : "operator" },
                ["date"] = Now, ["content"] = content, ["type"] = "text", ["is_seen"] = false
            };
            chat["messages"].AsArray().Add(m);
            return m;
        }

        static object GoftinoChat(Req r, Func<JsonObject, object> then)
        {
            // Any non-empty goftino-key header passes in this stub, whereas Goftino's service
            // accepts only a valid API key and rejects other keys.
            if (string.IsNullOrEmpty(r.Ctx.Request.Headers["goftino-key"].ToString())) return Err(401, 1, "goftino-key is required");
            string id = r.Q("chat_id") != "" ? r.Q("chat_id") : r.F("chat_id")?.ToString();
            return id != null && GoftinoChats.TryGetValue(id, out var chat) ? then(chat) : Err(404, 2, "chat not found");
        }

        static void MapGoftino(WebApplication app)
        {
            lock (GoftinoChats) GoftinoChats.Clear();
            Post(app, "/v1/create_chat", r =>
            {
                if (string.IsNullOrEmpty(r.Ctx.Request.Headers["goftino-key"].ToString())) return Err(401, 1, "goftino-key is required");
                string id = "c" + S.NextId();
                var chat = GoftinoChats[id] = new JsonObject { ["chat_id"] = id, ["user_id"] = "u" + S.NextId(), ["messages"] = new JsonArray() };
                GoftinoMessage(chat, "user", r.F("user_message")?.ToString() ?? "");
                return new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["chat_id"] = id, ["user_id"] = Clone(chat["user_id"]) } };
            }, false);
            Get(app, "/v1/chat_data", r => GoftinoChat(r, chat =>
            {
                var all = chat["messages"].AsArray().OfType<JsonObject>().ToList();
                // from_date: the messages after it, where it reads as a date; limit: the newest so many.
                if (DateTime.TryParse(r.Q("from_date"), out var from)) all = all.Where(m => DateTime.Parse(m["date"].ToString()).ToUniversalTime() > from.ToUniversalTime()).ToList();
                if (int.TryParse(r.Q("limit"), out int limit)) all = all.Skip(Math.Max(0, all.Count - limit)).ToList();
                return new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["messages"] = Arr(all), ["messages_count"] = all.Count, ["chat_status"] = "open", ["user_id"] = Clone(chat["user_id"]) } };
            }), false);
            Post(app, "/v1/send_message_from_user", r => GoftinoChat(r, chat =>
                new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["message_id"] = Clone(GoftinoMessage(chat, "user", r.F("message")?.ToString() ?? "")["message_id"]) } }), false);
        }
    }
}
