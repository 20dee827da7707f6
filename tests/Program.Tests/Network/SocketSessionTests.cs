using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameServer;
using Network;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.NetworkSession
{
    // N1: the socket session of the start's own scene, on the engine's frame loop, against the game server's
    // stand-in on free loopback ports.
    [Collection("Engine")]
    public sealed class SocketSessionTests : IDisposable
    {
        readonly string data = Directory.CreateTempSubdirectory("n1-").FullName;
        readonly List<string> log = new List<string>();
        // Started before the engine's loop owns the thread, so that no await needs the loop.
        readonly StandInServer server = StandInServer.StartAsync(0, 0, 0).GetAwaiter().GetResult();

        public SocketSessionTests() => Application.logMessageReceived += OnLog;

        void OnLog(string message, string stack, LogType type) { lock (log) log.Add(message); }

        bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

        public void Dispose()
        {
            GameStart.Unload();
            Application.logMessageReceived -= OnLog;
            server.DisposeAsync().AsTask().Wait();
            Directory.Delete(data, true);
        }

        // An observer as the game's are: registered with the session's registry while enabled.
        sealed class Listener : BaseSocketObserver
        {
            public readonly List<ObjectForSend> Messages = new List<ObjectForSend>();
            public int Authenticated;
            protected override void HandleMessage(ObjectForSend message) => Messages.Add(message);
            public override void OnAuthenticated() => Authenticated++;
        }

        static bool Run(Func<bool> until, int seconds) => EngineHost.RunUntil(until, 60 * seconds);

        static bool Shows(PanelType panel) => UiManager.Instance && UiManager.Instance.ActivePanel?.typePanel == panel;

        [Fact]
        public void N1_acks_resends_reconnects_refreshes_the_token_and_dispatches_to_observers()
        {
            GameStart.Configure(data);
            // The client's own wire log (metadata only) shows its acks.
            GameStart.Asset<SocketConfigAsset>().config.LogWirePayloads = true;
            GameStart.BuildFirstScene(network =>
            {
                ServerEnvironmentConfig local = network.ActiveEnvironment;
                local.WebApi.Port = server.WebApiPort.ToString();
                local.Socket.Port = server.SocketPort.ToString();
                local.Asset.Port = server.AssetPort.ToString();
            });
            // The boot chain signs in and connects the socket on its way to the main menu; a new account waits on
            // its first-profile panel first, so the socket is connected here as the chain's ConnectToSocketTask does
            // (a connect while the session is active is ignored). The auth reply authenticates the session.
            Assert.True(Run(() => Shows(PanelType.PanelMainMenu20) || Shows(PanelType.PanelProfileFirstUpdate207), 30));
            SocketService socket = SocketService.Instance;
            SelvoroManager selvoro = SelvoroManager.Instance;
            Token token = selvoro.userData.token;
            int userId = selvoro.userData.user.Id;
            socket.Connect(token.AccessToken, token.RefreshToken, userId);
            Func<bool> live = () => socket.State.IsAuthenticated && server.IsConnected(userId);
            Assert.True(Run(live, 10));
            Listener listener = new GameObject("Listener").AddComponent<Listener>();

            // A server message reaches the registered observer, and the client acks it.
            Task sent = server.SendAsync(userId, "{\"todo\":100101,\"objectDataType\":[\"String\"],\"objectData\":[\"hello\"]}");
            Assert.True(Run(() => sent.IsCompleted && listener.Messages.Count == 1 && Logged("SendAck todo=AddMessage requestIndex=1"), 10));
            Assert.Equal("hello", listener.Messages[0].objectData[0]);

            // The server drops the connection: a reliable send made meanwhile is delivered (queued or resent) once the
            // session has reconnected and authenticated again.
            server.DropConnections();
            socket.Send(new ObjectForSend { todoEnum = ObjectForSend.TodoEnum.AddMessage }.addData("while away"));
            Assert.True(Run(() => listener.Authenticated == 1 && live() && server.Received(userId).Any(m => m.Contains("while away")), 20));

            // The server expires the token: the rejected reconnect refreshes it and authenticates with the new one.
            string expired = selvoro.userData.token.AccessToken;
            server.ExpireTokens();
            server.DropConnections();
            Assert.True(Run(() => listener.Authenticated == 2 && live(), 30));
            Assert.True(Logged("Auth failed: TokenExpired"));
            Assert.NotEqual(expired, selvoro.userData.token.AccessToken);
            Assert.Equal(selvoro.userData.token.AccessToken, socket.Auth.Token);
            // Each message was handled once, though the server and the client resent until acked.
            Assert.Single(listener.Messages);
            Assert.Single(server.Received(userId), m => m.Contains("while away"));
        }
    }
}
