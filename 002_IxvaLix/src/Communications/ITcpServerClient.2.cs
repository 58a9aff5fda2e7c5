/*
 * Describes one connected client: its Guid identity, remote endpoint and connection state, sending
 * bytes or text, disconnecting, and events for received data and errors.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaLix.Communications;

public interface ITcpServerClient : IAsyncDisposable
{
    Guid Id { get; }
    EndPoint RemoteEndPoint { get; }
    bool IsConnected { get; }

    Task SendAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    Task SendAsync(string text, CancellationToken cancellationToken = default);
    Task DisconnectAsync(CancellationToken cancellationToken = default);

    event EventHandler<DataReceivedEventArgs>? DataReceived;
    event EventHandler<TcpErrorEventArgs>? Error;
}
