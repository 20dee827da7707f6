// Stands in for the Goftino support-chat service (its /v1 routes that GoftinoNetwork calls): chats opened for a
// player, the player's messages kept per chat and read back, in the shapes GoftinoNetwork's DTOs read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace GameServer
{
    static partial class Rest
    {
        /// <summary>The support chats by chat id: each one's messages in order.</summary>
        public static readonly Dictionary<string, List<JsonObject>> SupportChats = new Dictionary<string, List<JsonObject>>();

        static JsonObject SupportMessage(string content, string from) => new JsonObject
        {
            ["message_id"] = S.NextId().ToString(), ["sender"] = new JsonObject { ["from"] = from, ["id"] = "0" },
            ["date"] = Now, ["content"] = content, ["type"] = "text", ["is_seen"] = false
        };

        static void MapGoftino(WebApplication app)
        {
            Post(app, "/v1/create_chat", r =>
            {
                string chat = "chat-" + S.NextId(), user = "guser-" + S.NextId();
                SupportChats[chat] = new List<JsonObject> { SupportMessage(r.F("user_message")?.ToString(), "user") };
                return new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["chat_id"] = chat, ["user_id"] = user } };
            }, false);
            Post(app, "/v1/send_message_from_user", r =>
            {
                if (!SupportChats.TryGetValue(r.F("chat_id")?.ToString() ?? "", out var chat)) return Err(404, 8004, "Chat not found");
                var m = SupportMessage(r.F("message")?.ToString(), "user");
                chat.Add(m);
                return new JsonObject { ["status"] = "success", ["data"] = Clone(m) };
            }, false);
            Get(app, "/v1/chat_data", r =>
            {
                if (!SupportChats.TryGetValue(r.Q("chat_id"), out var chat)) return Err(404, 8004, "Chat not found");
                var since = DateTime.TryParse(r.Q("from_date"), out var d) ? d.ToUniversalTime() : DateTime.MinValue;
                var list = chat.Where(m => DateTime.Parse(m["date"].ToString()).ToUniversalTime() > since).ToList();
                if (int.TryParse(r.Q("limit"), out var limit) && limit > 0) list = list.Skip(Math.Max(0, list.Count - limit)).ToList();
                return new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["messages"] = Arr(list), ["messages_count"] = list.Count, ["chat_status"] = "open", ["current_owner"] = new JsonArray(), ["all_operators"] = new JsonArray() } };
            }, false);
        }
    }
}
