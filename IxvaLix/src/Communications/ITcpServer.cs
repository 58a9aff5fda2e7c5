/*
 * Contract for a listener that tracks many connections. It lets handlers veto incoming sockets and
 * sends data to every client or to one client. Clients can be chosen by Guid or by object, and
 * text is encoded with the server's encoding.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace IxvaLix.Communications
{
    public interface ITcpServer : IAsyncDisposable
    {
        bool IsRunning { get; }
        IReadOnlyCollection<ITcpServerClient> Clients { get; }

        event EventHandler<ClientConnectingEventArgs>? ClientConnecting;
        event EventHandler<ClientConnectedEventArgs>? ClientConnected;
        event EventHandler<ClientDisconnectedEventArgs>? ClientDisconnected;
        event EventHandler<ClientDataReceivedEventArgs>? ClientDataReceived;
        event EventHandler<TcpErrorEventArgs>? Error;

        /// <summary>
        /// Begins listening on the given port on every interface; Clients fills only after this.
        /// </summary>
        Task StartAsync(int port, CancellationToken cancellationToken = default);
        Task StopAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Targets every client currently tracked, one at a time.
        /// </summary>
        Task BroadcastAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
        Task BroadcastAsync(string text, CancellationToken cancellationToken = default);

        /// <summary>
        /// The Boolean result reports whether the target was found, not whether the remote side
        /// received the data.
        /// </summary>
        Task<bool> SendToClientAsync(Guid clientId, ReadOnlyMemory<byte> data,
            CancellationToken cancellationToken = default);

        Task<bool> SendToClientAsync(Guid clientId, string text,
            CancellationToken cancellationToken = default);

        Task<bool> SendToClientAsync(ITcpServerClient client, ReadOnlyMemory<byte> data,
            CancellationToken cancellationToken = default);

        Task<bool> SendToClientAsync(ITcpServerClient client, string text,
            CancellationToken cancellationToken = default);
    }
}
