// Stand-in for Fleck (not served here): only the members sollaVel calls, handing on to
// WebSocketSharp-netstandard's server. Each connection's handlers are set by the caller of Start.
using System;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public static class FleckLog
    {
        public static LogLevel Level { get; set; }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
        void Close();
    }

    public interface IWebSocketConnectionInfo
    {
        string Origin { get; }
    }

    public class WebSocketServer
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location, bool supportDualStack = true)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.Log.Level = FleckLog.Level == LogLevel.Debug ? WebSocketSharp.LogLevel.Debug : WebSocketSharp.LogLevel.Error;
            server.AddWebSocketService<Connection>("/", connection => config(connection));
            server.Start();
        }

        private class Connection : WebSocketBehavior, IWebSocketConnection, IWebSocketConnectionInfo
        {
            private Action onOpen = () => { };
            private Action onClose = () => { };
            private Action<string> onMessage = message => { };
            private Action<Exception> onError = ex => { };

            Action IWebSocketConnection.OnOpen { get => onOpen; set => onOpen = value; }
            Action IWebSocketConnection.OnClose { get => onClose; set => onClose = value; }
            Action<string> IWebSocketConnection.OnMessage { get => onMessage; set => onMessage = value; }
            Action<Exception> IWebSocketConnection.OnError { get => onError; set => onError = value; }

            IWebSocketConnectionInfo IWebSocketConnection.ConnectionInfo => this;

            string IWebSocketConnectionInfo.Origin => Context.Origin;

            void IWebSocketConnection.Close() => Context.WebSocket.CloseAsync();

            Task IWebSocketConnection.Send(string message)
            {
                var done = new TaskCompletionSource<bool>();
                try
                {
                    SendAsync(message, sent => done.TrySetResult(sent));
                }
                catch (InvalidOperationException ex)
                {
                    // The page has gone: the reply's task fails, as Fleck's does; it is no socket error.
                    done.TrySetException(ex);
                }
                return done.Task;
            }

            protected override void OnOpen() => onOpen();

            protected override void OnClose(CloseEventArgs e) => onClose();

            protected override void OnMessage(MessageEventArgs e) => onMessage(e.Data);

            protected override void OnError(ErrorEventArgs e) => onError(e.Exception);
        }
    }
}
