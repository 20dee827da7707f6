using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GameServer;
using Program.Tests.Start;
using UnityEngine;
using UnityEngine.UI;

namespace Program.Tests.Social
{
    // The social jobs' start: the player's session, and another player who acts through the server's REST routes.
    public abstract class SocialSession : StartSession
    {
        // Another player, signed in on a device of its own.
        protected sealed class Peer
        {
            readonly HttpClient http = new HttpClient();
            readonly string token;
            public readonly int Id;

            public Peer(StandInServer s, string device, string referralCode = null)
            {
                http.BaseAddress = new Uri("http://127.0.0.1:" + s.WebApiPort);
                JsonNode login = Call("POST", "/api/v2/auth/authenticate", new JsonObject { ["deviceGuid"] = device, ["referralCode"] = referralCode });
                token = login["accessToken"].ToString();
                Id = login["userId"].GetValue<int>();
            }

            public JsonNode Call(string method, string route, JsonNode body = null)
            {
                var request = new HttpRequestMessage(new HttpMethod(method), route);
                if (token != null) request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                if (body != null) request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
                string text = Task.Run(async () => await (await http.SendAsync(request)).Content.ReadAsStringAsync()).Result;
                return JsonNode.Parse(text);
            }
        }

        protected int Me => SelvoroManager.Instance.userData.user.Id;

        // The active button named so (a placeholder is named after its field) under a root.
        protected static Button ButtonOf(Component root, string name) =>
            root.GetComponentsInChildren<Button>(true).First(b => b.name == name);

        // The conversation's row tapped: the chat page opens on it.
        protected static ChatPageController Open(ConversationUIItem row, long id)
        {
            ButtonOf(row, "conversationUIItemButton").onClick.Invoke();
            ChatPageController chat = Object.FindFirstObjectByType<SocialUIManager>().chatPageController;
            Xunit.Assert.True(EngineHost.RunUntil(() => chat.CurrentConversationId == id, Frames));
            return chat;
        }

        // A toast on screen with this text.
        protected static bool Toasted(string text) => Object.FindObjectsByType<ToastPopup>(FindObjectsSortMode.None)
            .Any(t => t.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>(true).Any(m => m.text == text));

        protected T Locked<T>(Func<ServerState, T> read) { lock (server.State.Gate) return read(server.State); }
    }
}
