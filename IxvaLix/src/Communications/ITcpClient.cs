/*
 * Contract for one outgoing connection: connect, send bytes or text, and get events for connect,
 * disconnect, received chunks and errors.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaLix.Communications
{
    public interface ITcpClient
    {
        bool IsConnected { get; }
        EndPoint? RemoteEndPoint { get; }

        event EventHandler? Connected;
        event EventHandler? Disconnected;
        event EventHandler<DataReceivedEventArgs>? DataReceived;
        event EventHandler<TcpErrorEventArgs>? Error;

        /// <summary>
        /// The host and port select the remote server; a second call while a connection exists is
        /// not expected to succeed.
        /// </summary>
        Task ConnectAsync(string host, int port, CancellationToken cancellationToken = default);
        Task DisconnectAsync(CancellationToken cancellationToken = default);

        Task SendAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
        Task SendAsync(string text, CancellationToken cancellationToken = default);
    }
}
