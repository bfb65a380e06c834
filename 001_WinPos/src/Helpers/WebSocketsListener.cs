/*
 * Keeps one client websocket and turns each complete incoming message into the parameterless
 * OnMessageReceived event; the message text is only logged. ConnectAsync first drops any earlier
 * connection, then connects and starts a receive loop. The loop runs until the socket leaves the
 * open state, a close frame arrives, or DisconnectAsync cancels its token. SendAsync does nothing
 * unless the socket is open.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WinPos.Helpers
{
    /// <summary>
    /// Канал уведомлений сервера: каждое пришедшее сообщение поднимает OnMessageReceived.
    /// </summary>
    public class WebSocketsListener
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ClientWebSocket socket;
        private CancellationTokenSource cancellation;

        /// <summary>
        /// Raised from the receive loop, on whatever thread its awaits resume on. Handlers get no
        /// payload.
        /// </summary>
        public event Action OnMessageReceived;

        public async Task ConnectAsync(string url)
        {
            await DisconnectAsync();
            socket = new ClientWebSocket();
            cancellation = new CancellationTokenSource();
            await socket.ConnectAsync(new Uri(url), cancellation.Token);
            // The loop is started without being awaited, so ConnectAsync returns once connected.
            // The loop gets this socket and token as arguments, so a later reconnect does not swap
            // the socket under it.
            _ = ReceiveAsync(socket, cancellation.Token);
        }

        public async Task SendAsync(string text)
        {
            if (socket == null || socket.State != WebSocketState.Open)
                return;
            var data = Encoding.UTF8.GetBytes(text);
            await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, cancellation.Token);
        }

        public async Task DisconnectAsync()
        {
            if (socket == null)
                return;
            // Cancelling first ends the pending receive. Only an open socket gets a close frame,
            // and a failure while closing is logged but still leads to disposal.
            cancellation.Cancel();
            try
            {
                if (socket.State == WebSocketState.Open)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.Warn("WebSocket: ошибка закрытия: " + ex.Message);
            }
            socket.Dispose();
            socket = null;
        }

        private async Task ReceiveAsync(ClientWebSocket ws, CancellationToken token)
        {
            // A message longer than 4096 bytes arrives in several receives and is gathered in the
            // stream until EndOfMessage.
            var buffer = new byte[4096];
            try
            {
                while (ws.State == WebSocketState.Open && !token.IsCancellationRequested)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                            break;

                        Logger.Debug("WebSocket: " + Encoding.UTF8.GetString(message.ToArray()));
                        OnMessageReceived?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception after cancellation is the normal end of a disconnect and is not
                // logged.
                if (!token.IsCancellationRequested)
                    Logger.Warn("WebSocket: соединение прервано: " + ex.Message);
            }
        }
    }
}
