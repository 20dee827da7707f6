// Stand-in for websocket-sharp's client (namespace WebSocketSharp). The package served by NuGet
// (WebSocketSharp-netstandard) starts its message loop with a delegate BeginInvoke, which .NET does not
// support, so it cannot run here. This one hands on to System.Net.WebSockets.ClientWebSocket with the
// members the game calls: events are raised on the connecting or receiving thread, as websocket-sharp does.
using System;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public enum WebSocketState : ushort { Connecting = 0, Open = 1, Closing = 2, Closed = 3 }

    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(byte[] rawData, bool isText) { RawData = rawData; IsText = isText; }
        public byte[] RawData { get; }
        public string Data => Encoding.UTF8.GetString(RawData);
        public bool IsText { get; }
        /// <summary>
        /// Always false here; in websocket-sharp it is true for a ping frame passed to OnMessage
        /// when EmitOnPing is set, while this stub never passes pings on.
        /// </summary>
        public bool IsPing => false;
    }

    public static class Ext
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }

    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason, bool wasClean) { Code = code; Reason = reason; WasClean = wasClean; }
        public ushort Code { get; }
        public string Reason { get; }
        public bool WasClean { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception) { Message = message; Exception = exception; }
        public string Message { get; }
        public Exception Exception { get; }
    }

    public class ClientSslConfiguration
    {
        /// <summary>
        /// Never read by Connect, which copies only the validation callback; websocket-sharp uses
        /// these protocols for its TLS handshake, so here the runtime's defaults apply.
        /// </summary>
        public SslProtocols EnabledSslProtocols { get; set; }
        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }
    }

    public class WebSocket : IDisposable
    {
        readonly Uri uri;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
        readonly ClientSslConfiguration ssl = new ClientSslConfiguration();
        int closed;

        public WebSocket(string url, params string[] protocols)
        {
            // Any absolute URI is taken; websocket-sharp throws an ArgumentException for a URL
            // whose scheme is not ws or wss, while here a bad scheme only fails in Connect,
            // through OnError.
            uri = new Uri(url);
            foreach (string p in protocols) socket.Options.AddSubProtocol(p);
        }

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;

        public WebSocketState ReadyState { get; private set; } = WebSocketState.Connecting;
        public bool IsSecure => uri.Scheme == "wss";
        public TimeSpan WaitTime { get; set; } = TimeSpan.FromSeconds(5);
        public ClientSslConfiguration SslConfiguration
            => IsSecure ? ssl : throw new InvalidOperationException("This instance does not use a secure connection.");

        public void Connect()
        {
            try
            {
                if (IsSecure && ssl.ServerCertificateValidationCallback != null)
                    socket.Options.RemoteCertificateValidationCallback = ssl.ServerCertificateValidationCallback;
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                    socket.ConnectAsync(uri, timeout.Token).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ErrorEventArgs("An exception has occurred while connecting.", e));
                Closed(1006, "An exception has occurred while connecting.", false);
                return;
            }
            ReadyState = WebSocketState.Open;
            OnOpen?.Invoke(this, EventArgs.Empty);
            Task.Run(ReceiveLoop);
        }

        public void ConnectAsync() => Task.Run(Connect);

        async Task ReceiveLoop()
        {
            var buffer = new byte[16 * 1024];
            var message = new System.IO.MemoryStream();
            try
            {
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        ReadyState = WebSocketState.Closing;
                        try { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch (Exception) { }
                        Closed((ushort)(r.CloseStatus ?? WebSocketCloseStatus.Empty), r.CloseStatusDescription ?? "", true);
                        return;
                    }
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    try { OnMessage?.Invoke(this, new MessageEventArgs(data, r.MessageType == WebSocketMessageType.Text)); }
                    catch (Exception e) { OnError?.Invoke(this, new ErrorEventArgs(e.Message, e)); }
                }
            }
            catch (Exception e)
            {
                if (Volatile.Read(ref closed) == 0) OnError?.Invoke(this, new ErrorEventArgs(e.Message, e));
            }
            Closed(1006, "", false);
        }

        public void Send(string data) => Send(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text);
        public void Send(byte[] data) => Send(data, WebSocketMessageType.Binary);

        void Send(byte[] data, WebSocketMessageType type)
        {
            if (ReadyState != WebSocketState.Open) { OnError?.Invoke(this, new ErrorEventArgs("The current state of the connection is not Open.", null)); return; }
            sending.Wait();
            try { socket.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None).GetAwaiter().GetResult(); }
            catch (Exception e) { OnError?.Invoke(this, new ErrorEventArgs(e.Message, e)); }
            finally { sending.Release(); }
        }

        // The runtime's socket answers the server's pings and keeps the connection alive itself; a ping from
        // here reports whether the connection is still open.
        public bool IsAlive => Ping();
        /// <summary>
        /// Sends no ping frame: websocket-sharp sends one and waits up to WaitTime for the pong,
        /// while this answer comes only from the two state checks.
        /// </summary>
        public bool Ping() => ReadyState == WebSocketState.Open && socket.State == System.Net.WebSockets.WebSocketState.Open;

        public void Close()
        {
            if (ReadyState == WebSocketState.Closed) return;
            ReadyState = WebSocketState.Closing;
            try
            {
                using (var timeout = new CancellationTokenSource(WaitTime))
                    socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token).GetAwaiter().GetResult();
            }
            catch (Exception) { socket.Abort(); }
            Closed(1005, "", true);
        }

        public void CloseAsync() => Task.Run(Close);

        void Closed(ushort code, string reason, bool clean)
        {
            if (Interlocked.Exchange(ref closed, 1) == 1) return;
            ReadyState = WebSocketState.Closed;
            OnClose?.Invoke(this, new CloseEventArgs(code, reason, clean));
        }

        void IDisposable.Dispose() => Close();
    }
}
