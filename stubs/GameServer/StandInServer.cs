// The game server's stand-in: starts the REST, socket and asset servers on 127.0.0.1 and offers the hooks
// that a test or the console uses (release, token expiry, dropping sockets, sending a message to a user, a request as a user).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public sealed class StandInServer : IAsyncDisposable
    {
        readonly List<WebApplication> _apps = new List<WebApplication>();
        SocketHub _hub;

        public ServerState State { get; } = new ServerState();
        public int WebApiPort { get; private set; }
        public int SocketPort { get; private set; }
        public int AssetPort { get; private set; }

        /// <summary>Port 0 picks a free loopback port; the chosen ports are in WebApiPort, SocketPort and AssetPort.</summary>
        public static async Task<StandInServer> StartAsync(int webApiPort, int socketPort, int assetPort, string assetFolder = null)
        {
            var s = new StandInServer();
            s._hub = new SocketHub(s.State);
            Rest.Push = (user, msg) => _ = s._hub.SendAsync(user, msg);
            s.WebApiPort = await s.Start(webApiPort, app => Rest.Map(app, s.State));
            s.SocketPort = await s.Start(socketPort, app =>
            {
                app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });
                app.Map("/Echo", (Func<HttpContext, Task>)s._hub.Accept);
            });
            s.AssetPort = await s.Start(assetPort, app => app.Run(async ctx =>
            {
                // Files of the --assets folder, by path; nothing outside it.
                string root = assetFolder != null ? Path.GetFullPath(assetFolder) : null;
                string file = root != null ? Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(ctx.Request.Path.Value ?? "").TrimStart('/'))) : null;
                if (file == null || !file.StartsWith(root) || !File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
                ctx.Response.ContentType = file.EndsWith(".png") ? "image/png" : file.EndsWith(".jpg") ? "image/jpeg" : file.EndsWith(".json") ? "application/json" : "application/octet-stream";
                await ctx.Response.SendFileAsync(file);
            }));
            return s;
        }

        async Task<int> Start(int port, Action<WebApplication> map)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // No console lifetime: Ctrl+C and SIGTERM end the process as usual, in tests too.
            builder.Services.AddSingleton<IHostLifetime, PlainLifetime>();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            map(app);
            await app.StartAsync();
            _apps.Add(app);
            var address = app.Services.GetService(typeof(IServer)) is IServer server ? server.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault() : null;
            return address != null ? new Uri(address).Port : port;
        }

        /// <summary>The release the server announces: a version x.y.z (compared as x*1000000+y*10000+z), forced or not.</summary>
        public void SetRelease(string version, bool force)
        {
            var p = version.Split('.').Select(int.Parse).ToArray();
            int code = p[0] * 1000000 + (p.Length > 1 ? p[1] * 10000 : 0) + (p.Length > 2 ? p[2] : 0);
            lock (State.Gate)
            {
                var r = State.Release;
                r["Id"] = r["Id"].GetValue<int>() + 1;
                r["Name"] = version;
                r["Version"] = version;
                r["BundleVersionCode"] = code;
                r["ShowUpdate"] = true;
                r["ForceUpdate"] = force;
                r["LastForceUpdateVersion"] = force ? code : null;
                r["ReleaseDate"] = DateTime.UtcNow.ToString("o");
            }
        }

        /// <summary>Every access token issued so far is now expired: REST answers 401 and the socket auth fails.</summary>
        public void ExpireTokens() => State.ExpireTokens();

        /// <summary>Closes every socket connection from the server side.</summary>
        public void DropConnections() => _hub.DropConnections();

        /// <summary>A server message (ObjectForSend JSON) to a user's socket, reliable: indexed and resent until acked.</summary>
        public Task SendAsync(int userId, string objectForSendJson)
        {
            var msg = (JsonObject)JsonNode.Parse(objectForSendJson);
            foreach (var k in new[] { "state", "objectDataType", "objectData" })
                if (msg[k] == null) msg[k] = new JsonArray();
            return _hub.SendAsync(userId, msg);
        }

        /// <summary>A request to the stand-in's own REST routes in a new session of the user (none for 0), as that user's client
        /// makes it, so that what the route stores and pushes comes from that user; the answer's status and body.</summary>
        public async Task<string> RequestAsync(int userId, string method, string route, string json)
        {
            using var request = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), $"http://127.0.0.1:{WebApiPort}{route}");
            if (userId != 0)
            {
                lock (State.Gate) if (!State.Users.ContainsKey(userId)) throw new ArgumentException("no user " + userId);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", State.Issue(userId).Access);
            }
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            using var http = new HttpClient();
            using var response = await http.SendAsync(request);
            return (int)response.StatusCode + " " + await response.Content.ReadAsStringAsync();
        }

        /// <summary>The one-time code last sent for "phone:&lt;number&gt;" or "email:&lt;address&gt;" (0 when none), as the SMS or e-mail would bring it.</summary>
        public int SentCode(string key) { lock (State.Gate) return Rest.Otps.GetValueOrDefault(key); }

        public IReadOnlyList<string> Received(int userId) => _hub.Received(userId);
        public bool IsConnected(int userId) => _hub.IsConnected(userId);

        sealed class PlainLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken ct) => Task.CompletedTask;
            public Task StopAsync(CancellationToken ct) => Task.CompletedTask;
        }

        public async ValueTask DisposeAsync()
        {
            _hub?.DropConnections();
            foreach (var app in _apps) { await app.StopAsync(); await app.DisposeAsync(); }
            _apps.Clear();
        }
    }
}
