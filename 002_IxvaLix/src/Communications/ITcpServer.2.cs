/*
 * Declares the contract for an asynchronously disposable TCP server that is started on a port and
 * later stopped, and that exposes its connected clients. It sends bytes or text either to every
 * client or to a single one. It reports connections, disconnections, received data and errors
 * through events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaLix.Communications;

public interface ITcpServer : IAsyncDisposable
{
    bool IsRunning { get; }
    /// <summary>
    /// Clients are exposed as a read-only collection, so callers can look at the set of clients but
    /// cannot add or remove entries through this property.
    /// </summary>
    IReadOnlyCollection<ITcpServerClient> Clients { get; }

    Task StartAsync(int port, CancellationToken cancellationToken = default);
    Task StopAsync(CancellationToken cancellationToken = default);

    Task BroadcastAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    Task BroadcastAsync(string text, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends to a single client return a bool result, and each comes in a byte form and a text
    /// form; the client is named here by its Guid Id.
    /// </summary>
    Task<bool> SendToClientAsync(Guid clientId, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    Task<bool> SendToClientAsync(Guid clientId, string text, CancellationToken cancellationToken = default);

    Task<bool> SendToClientAsync(ITcpServerClient client, ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default);
    Task<bool> SendToClientAsync(ITcpServerClient client, string text, CancellationToken cancellationToken = default);

    /// <summary>
    /// Connection changes are raised as three separate events (connecting, connected and
    /// disconnected), each with its own argument type.
    /// </summary>
    event EventHandler<ClientConnectingEventArgs> ClientConnecting;
    event EventHandler<ClientConnectedEventArgs> ClientConnected;
    event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
    event EventHandler<ClientDataReceivedEventArgs> ClientDataReceived;
    event EventHandler<TcpErrorEventArgs> Error;
}
