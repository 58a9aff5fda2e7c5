/*
 * Contract for one connection held by the server: its Guid, its endpoint, sending, disconnecting
 * and a receive loop that raises data and error events.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaLix.Communications
{
    public interface ITcpServerClient : IAsyncDisposable
    {
        Guid Id { get; }
        EndPoint RemoteEndPoint { get; }
        bool IsConnected { get; }

        event EventHandler<DataReceivedEventArgs>? DataReceived;
        event EventHandler<TcpErrorEventArgs>? Error;

        /// <summary>
        /// The server runs this loop after announcing the client; the connection is closed when the
        /// loop ends.
        /// </summary>
        Task StartReceiveLoopAsync(CancellationToken cancellationToken);

        Task SendAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
        Task SendAsync(string text, CancellationToken cancellationToken = default);

        /// <summary>
        /// Closing also makes the owning server remove the client and raise ClientDisconnected.
        /// </summary>
        Task DisconnectAsync(CancellationToken cancellationToken = default);
    }
}
