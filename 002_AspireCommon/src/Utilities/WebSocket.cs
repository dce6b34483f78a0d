/*
 * Opens a client WebSocket to a given URL and keeps two loops running while it stays open. One
 * loop sends a keep-alive frame every five seconds, and the other hands each text frame received
 * to a callback. Construction starts the connection without waiting. A failure to connect, send or
 * receive is logged and passed to the error callback. Sends from the keep-alive loop and from
 * SendMessage share a one-slot semaphore, so they never overlap.
 */
using Aspire.Common.Utilities;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Aspire.Common.Utilities
{
    public class WebSocket
    {
        public enum KeepAliveFrames
        {
            /// <summary>
            /// The keep-alive sends the numeric value as text, so a ping goes out as the string
            /// "9".
            /// </summary>
            Ping = 0x9,
            Pong = 0xa
        }
        readonly ClientWebSocket _clientWebSocket;
        readonly string _connectionUrl;
        readonly Action<Exception> _onError;
        readonly Action<string> _onMessage;
        // the socket takes one send at a time: the keep-alive and the app's messages wait their turn
        readonly SemaphoreSlim _sendLock = new(1, 1);

        public WebSocket(string connectionUrl, Action<Exception> onError, Action<string> onMessage)
        {
            _clientWebSocket = new ClientWebSocket();

            _connectionUrl = connectionUrl;
            _onError = onError;
            _onMessage = onMessage;

            // Not awaited: the constructor returns before the connection exists, and SendMessage
            // does nothing until the state is Open.
            InitAsync();
        }
        async void InitAsync()
        {
            try
            {
                var uri = new Uri(_connectionUrl);
                await _clientWebSocket.ConnectAsync(uri, new System.Threading.CancellationToken());

                // Both loops end once the state leaves Open. An exception in either loop is caught
                // below and reported.
                await Task.WhenAll(EstablishKeepAlive(), EstablishMessageReceiver());
            }
            catch (Exception e)
            {
                AppLogger.LogError("WebSocket", "InitAsync()", e);
                _onError?.Invoke(e);
            }                     
        }
        bool _firstMobilePingSent = false;
        async Task EstablishKeepAlive()
        {
            while (_clientWebSocket.State == WebSocketState.Open)
            {
                string KeepAliveMessage = $"{((int)KeepAliveFrames.Ping)}";
                byte[] KeepAliveMessageBytes = Encoding.UTF8.GetBytes(KeepAliveMessage);
                await _sendLock.WaitAsync();
                try
                {
                    await _clientWebSocket.SendAsync(
                        new ArraySegment<byte>(KeepAliveMessageBytes),
                        WebSocketMessageType.Text, true,
                        new System.Threading.CancellationToken());
                }
                finally { _sendLock.Release(); }

                // The first pass also sends an identifying message once,
                // {"sender":"init","type":"mobile"}, after the first ping.
                if(!_firstMobilePingSent)
                {
                    SendMessage(JsonSerializer.Serialize(new { sender = "init", type = "mobile" }));
                    _firstMobilePingSent = true;
                }                

                await Task.Delay(5000);
            }
        }

        public void Close()
        {
            if(_clientWebSocket.State == WebSocketState.Open)
            {
                // Does nothing unless the socket is open. The close handshake is started but not
                // awaited.
                _clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, new System.Threading.CancellationToken());
            }
        }
        public async void SendMessage(string message)
        {
            // Waits for any send in progress, so a message queues behind the keep-alive rather
            // than failing.
            await _sendLock.WaitAsync();
            try
            {
                if(_clientWebSocket.State == WebSocketState.Open)
                {
                    byte[] MessageBytes = Encoding.UTF8.GetBytes(message);
                    await _clientWebSocket.SendAsync(
                        new ArraySegment<byte>(MessageBytes),
                        WebSocketMessageType.Text, true,
                        new System.Threading.CancellationToken());
                }
            }
            finally { _sendLock.Release(); }
        }

        async Task EstablishMessageReceiver()
        {
            // Each receive fills up to 1024 bytes and is passed on at once, so a text message
            // longer than that reaches onMessage in several pieces. Binary and close frames are
            // not passed on.
            byte[] buffer = new byte[1024];
            while (_clientWebSocket.State == WebSocketState.Open)
            {
                var result = await _clientWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), new System.Threading.CancellationToken());
                if(result.MessageType == WebSocketMessageType.Text)
                {
                    string returnDataText = Encoding.UTF8.GetString(buffer, 0, result.Count);

                    _onMessage?.Invoke(returnDataText);
                }
            }
        }
    }

    /// <summary>
    /// Property names are lowercase to match the JSON fields of the initial message the keep-alive
    /// loop sends.
    /// </summary>
    public class WebSocketMessage
    {
        public string sender { set; get; } = string.Empty;
        public string type { set; get; } = string.Empty;
    }
}
