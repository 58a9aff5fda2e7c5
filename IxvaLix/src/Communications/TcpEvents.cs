/*
 * Event payloads shared by the client and server. Received data carries both the raw bytes and
 * their decoded text. The connecting payload offers a writable Reject flag that handlers set.
 * Payloads that name a client or an exception refuse null at construction.
 */
using System;
using System.Net;

namespace IxvaLix.Communications
{
    /// <summary>
    /// Raised once per read, so Data holds one chunk, not necessarily one whole message.
    /// </summary>
    public sealed class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(ReadOnlyMemory<byte> data, string decodedText)
        {
            Data = data;
            Text = decodedText;
        }

        public ReadOnlyMemory<byte> Data { get; }
        /// <summary>
        /// Declared nullable although the constructor takes a non-null string.
        /// </summary>
        public string? Text { get; }
    }

    /// <summary>
    /// The server raises this before a connection gets a Guid or is added to Clients, so only the
    /// endpoint is known at that point.
    /// </summary>
    public sealed class ClientConnectingEventArgs : EventArgs
    {
        public ClientConnectingEventArgs(EndPoint? remoteEndPoint)
        {
            RemoteEndPoint = remoteEndPoint;
        }

        public EndPoint? RemoteEndPoint { get; }

        /// <summary>
        /// If set to true, the server will reject this connection.
        /// </summary>
        public bool Reject { get; set; }
    }

    public sealed class ClientConnectedEventArgs : EventArgs
    {
        public ClientConnectedEventArgs(ITcpServerClient client)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public ITcpServerClient Client { get; }
    }

    public sealed class ClientDisconnectedEventArgs : EventArgs
    {
        public ClientDisconnectedEventArgs(ITcpServerClient client)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public ITcpServerClient Client { get; }
    }

    /// <summary>
    /// Built by the server from a client's own DataReceived event, adding which client the chunk
    /// came from.
    /// </summary>
    public sealed class ClientDataReceivedEventArgs : EventArgs
    {
        public ClientDataReceivedEventArgs(ITcpServerClient client,
            ReadOnlyMemory<byte> data,
            string? text)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            Data = data;
            Text = text;
        }

        public ITcpServerClient Client { get; }
        public ReadOnlyMemory<byte> Data { get; }
        public string? Text { get; }
    }

    /// <summary>
    /// Used both for per-client failures and for failures in the server's accept loop.
    /// </summary>
    public sealed class TcpErrorEventArgs : EventArgs
    {
        public TcpErrorEventArgs(Exception exception)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }

        public Exception Exception { get; }
    }
}
