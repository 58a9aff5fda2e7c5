/*
 * Runs a TCP listener on every IPv4 interface and tracks each accepted connection until it closes.
 * The accept loop runs in the background and raises ClientConnecting, which can reject a socket.
 * Accepted sockets are wrapped in a TcpServerClient with its own receive loop and stored in a
 * dictionary keyed by a fresh Guid. The wrapper's events are re-raised as server events. When a
 * wrapper closes, its callback removes it from the dictionary and raises ClientDisconnected.
 * StartAsync must run before clients appear, and StopAsync tears everything down in a fixed order.
 * One encoding turns outgoing text into bytes and incoming bytes into text.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace IxvaLix.Communications
{
    public sealed class TcpServer : ITcpServer, IAsyncDisposable
    {
        /// <summary>
        /// Created by StartAsync and stopped by StopAsync; the accept loop reads it without
        /// locking.
        /// </summary>
        private TcpListener? _listener;
        /// <summary>
        /// Exists only while the server is started; IsRunning depends on it, and its token is
        /// handed to the accept loop and to every client receive loop.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Kept so that StopAsync can wait for the accept loop to finish before disconnecting
        /// clients.
        /// </summary>
        private Task? _acceptLoopTask;

        /// <summary>
        /// Filled by HandleClientAsync and emptied by RemoveClient or StopAsync, possibly from
        /// several thread-pool threads at once, hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ITcpServerClient> _clients = new();
        private readonly Encoding _encoding;
        /// <summary>
        /// Set only by DisposeAsync and checked only when starting, so sends and stops still run
        /// after disposal.
        /// </summary>
        private bool _disposed;

        public TcpServer(Encoding? encoding = null)
        {
            // A null encoding falls back to UTF-8, and the same instance is shared with every
            // accepted client.
            _encoding = encoding ?? Encoding.UTF8;
        }

        /// <summary>
        /// False before the first start, after StopAsync nulls the source, and as soon as the
        /// caller's linked token is cancelled.
        /// </summary>
        public bool IsRunning => _cts is not null && !_cts.IsCancellationRequested;

        public IReadOnlyCollection<ITcpServerClient> Clients => (IReadOnlyCollection<ITcpServerClient>)_clients.Values;

        public event EventHandler<ClientConnectingEventArgs>? ClientConnecting;
        public event EventHandler<ClientConnectedEventArgs>? ClientConnected;
        public event EventHandler<ClientDisconnectedEventArgs>? ClientDisconnected;
        public event EventHandler<ClientDataReceivedEventArgs>? ClientDataReceived;
        public event EventHandler<TcpErrorEventArgs>? Error;

        /// <summary>
        /// Binds and starts the listener synchronously, so a failure such as a port already in use
        /// is thrown by this call rather than through the returned task, which is always already
        /// complete. Calling it while running does nothing, even with a different port.
        /// </summary>
        public Task StartAsync(int port, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            if (IsRunning)
                return Task.CompletedTask;

            // Linking means that cancelling the caller's token also cancels the server's token,
            // and that ends every client receive loop.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            _listener = new TcpListener(IPAddress.Any, port);
            _listener.Start();
            // Not awaited here, because the loop runs for the server's lifetime.
            _acceptLoopTask = AcceptLoopAsync(_cts.Token);

            return Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken = default)
        {
            // Checks the source and not IsRunning, so a server whose caller's token was cancelled
            // still releases its listener.
            if (_cts is null)
                return;

            // The token is cancelled before the listener stops, so the pending accept ends with
            // cancellation, which the accept loop does not report as an error.
            _cts.Cancel();
            _listener?.Stop();

            if (_acceptLoopTask is not null)
            {
                try
                {
                    await _acceptLoopTask.ConfigureAwait(false);
                }
                catch
                {
                    // ignore cancellation issues
                }
            }

            // Each client is removed here, not only by its own close callback, which may still be
            // on its way from the cancelled receive loop when the Clear below runs; RemoveClient
            // deletes from _clients during this loop, which ConcurrentDictionary enumeration
            // tolerates, and ClientDisconnected fires once for each client.
            foreach (var client in _clients.Values)
            {
                try
                {
                    await client.DisconnectAsync(cancellationToken).ConfigureAwait(false);
                    RemoveClient(client.Id);
                }
                catch
                {
                    // ignore errors during shutdown of clients
                }
            }

            // Drops any entry still left, for example a client added while the loop above was
            // running.
            _clients.Clear();

            // Nulling the source makes IsRunning false, so a later StartAsync can create a new
            // listener.
            _cts.Dispose();
            _cts = null;
        }

        /// <summary>
        /// Sends to clients one after another. A client that fails, or a cancellation, is reported
        /// through Error and the remaining clients are still served. With no clients it completes
        /// without doing anything.
        /// </summary>
        public async Task BroadcastAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
        {
            foreach (var client in _clients.Values)
            {
                try
                {
                    await client.SendAsync(data, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Error?.Invoke(this, new TcpErrorEventArgs(ex));
                }
            }
        }

        public Task BroadcastAsync(string text, CancellationToken cancellationToken = default)
        {
            // Encoded once, so every client receives the same bytes.
            var data = _encoding.GetBytes(text);
            return BroadcastAsync(data, cancellationToken);
        }

        /// <summary>
        /// Returns false when the id is unknown, for example after the client has disconnected and
        /// been removed. Send failures propagate to the caller instead of going to Error.
        /// </summary>
        public async Task<bool> SendToClientAsync(Guid clientId, ReadOnlyMemory<byte> data,
            CancellationToken cancellationToken = default)
        {
            if (_clients.TryGetValue(clientId, out var client))
            {
                await client.SendAsync(data, cancellationToken).ConfigureAwait(false);
                return true;
            }
            return false;
        }

        public Task<bool> SendToClientAsync(Guid clientId, string text,
            CancellationToken cancellationToken = default)
        {
            var data = _encoding.GetBytes(text);
            return SendToClientAsync(clientId, data, cancellationToken);
        }

        /// <summary>
        /// Only a null client yields false; the client is not checked against _clients.
        /// </summary>
        public async Task<bool> SendToClientAsync(ITcpServerClient client, ReadOnlyMemory<byte> data,
            CancellationToken cancellationToken = default)
        {
            if (client is null)
                return false;

            await client.SendAsync(data, cancellationToken).ConfigureAwait(false);
            return true;
        }

        public Task<bool> SendToClientAsync(ITcpServerClient client, string text,
            CancellationToken cancellationToken = default)
        {
            if (client is null)
                return Task.FromResult(false);

            var data = _encoding.GetBytes(text);
            return SendToClientAsync(client, data, cancellationToken);
        }

        /// <summary>
        /// Loops until cancelled. Each accepted socket goes to the ClientConnecting handlers first,
        /// before any wrapper or Guid exists. Any exception other than disposal or cancellation is
        /// reported once and ends the loop, so no more connections are accepted.
        /// </summary>
        private async Task AcceptLoopAsync(CancellationToken cancellationToken)
        {
            if (_listener is null)
                return;

            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var tcpClient = await _listener.AcceptTcpClientAsync(cancellationToken).ConfigureAwait(false);
                    var connectingArgs = new ClientConnectingEventArgs(tcpClient.Client.RemoteEndPoint);
                    ClientConnecting?.Invoke(this, connectingArgs);

                    // A handler set Reject, so the socket is closed without ever appearing in
                    // Clients or raising ClientConnected.
                    if (connectingArgs.Reject)
                    {
                        tcpClient.Close();
                        continue;
                    }

                    // Fire-and-forget, so the loop can accept the next connection while this one
                    // is served.
                    _ = HandleClientAsync(tcpClient, cancellationToken);
                }
            }
            catch (ObjectDisposedException)
            {
                // listener stopped
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Error?.Invoke(this, new TcpErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Order matters here. The client is registered, then ClientConnected is raised, then
        /// handlers are attached, and only then does receiving start. This means no data event can
        /// come before ClientConnected. The await lasts until the connection ends.
        /// </summary>
        private async Task HandleClientAsync(System.Net.Sockets.TcpClient tcpClient, CancellationToken serverToken)
        {
            var client = new TcpServerClient(tcpClient, _encoding, id => RemoveClient(id));

            // Fails only on a duplicate Guid; the wrapper is then disposed without being
            // announced.
            if (!_clients.TryAdd(client.Id, client))
            {
                await client.DisposeAsync().ConfigureAwait(false);
                return;
            }

            ClientConnected?.Invoke(this, new ClientConnectedEventArgs(client));

            // The lambda captures the wrapper, so the server event says which client sent the
            // data.
            client.DataReceived += (_, e) =>
            {
                ClientDataReceived?.Invoke(this, new ClientDataReceivedEventArgs(client, e.Data, e.Text));
            };

            client.Error += (_, e) =>
            {
                Error?.Invoke(this, e);
            };

            await client.StartReceiveLoopAsync(serverToken).ConfigureAwait(false);
        }

        /// <summary>
        /// TryRemove succeeds only once per id, so ClientDisconnected fires at most once even if a
        /// client is closed from several paths.
        /// </summary>
        private void RemoveClient(Guid id)
        {
            if (_clients.TryRemove(id, out var client))
            {
                ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs(client));
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(TcpServer));
        }

        /// <summary>
        /// The flag is set before stopping, so a StartAsync racing with disposal throws, and a
        /// second DisposeAsync returns at once.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_disposed)
                return;

            _disposed = true;
            await StopAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Owns one accepted socket; the server creates it, tracks it by Id and is told through the
        /// close callback when it ends.
        /// </summary>
        private sealed class TcpServerClient : ITcpServerClient
        {
            private readonly System.Net.Sockets.TcpClient _tcpClient;
            private readonly NetworkStream _stream;
            private readonly Encoding _encoding;
            /// <summary>
            /// RemoveClient of the owning server; DisconnectAsync invokes it once.
            /// </summary>
            private readonly Action<Guid> _onClosed;
            private readonly EndPoint _remoteEndPoint;
            private bool _disposed;
            /// <summary>
            /// Allows one write at a time, so a broadcast and a targeted send to the same client
            /// cannot interleave their bytes on the stream.
            /// </summary>
            private readonly SemaphoreSlim _sendLock = new(1, 1);

            public TcpServerClient(System.Net.Sockets.TcpClient tcpClient, Encoding encoding, Action<Guid> onClosed)
            {
                _tcpClient = tcpClient;
                _stream = tcpClient.GetStream();
                _encoding = encoding;
                _onClosed = onClosed;
                // Cached at construction so it can still be read after the socket is closed.
                _remoteEndPoint = tcpClient.Client.RemoteEndPoint!;
                Id = Guid.NewGuid();
            }

            public Guid Id { get; }

            public EndPoint RemoteEndPoint => _remoteEndPoint;

            public bool IsConnected => !_disposed && _tcpClient.Connected;

            public event EventHandler<DataReceivedEventArgs>? DataReceived;
            public event EventHandler<TcpErrorEventArgs>? Error;

            /// <summary>
            /// Each read yields up to 4096 bytes and raises one DataReceived. TCP keeps no message
            /// boundaries, so a 10000-byte message arrives in at least three events, and small
            /// messages may arrive merged. One decoder serves the connection, so a character split
            /// across two reads comes whole in the second chunk's text.
            /// </summary>
            public async Task StartReceiveLoopAsync(CancellationToken cancellationToken)
            {
                var buffer = new byte[4096];
                var decoder = _encoding.GetDecoder();

                try
                {
                    while (!cancellationToken.IsCancellationRequested && !_disposed)
                    {
                        var read = await _stream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)
                            .ConfigureAwait(false);

                        // A zero-byte read means the remote side closed the connection.
                        if (read == 0)
                            break;

                        // The read buffer is reused on the next pass, so handlers get their own
                        // copy of exactly the bytes read.
                        var data = new byte[read];
                        Buffer.BlockCopy(buffer, 0, data, 0, read);
                        var chars = new char[decoder.GetCharCount(data, 0, read)];
                        decoder.GetChars(data, 0, read, chars, 0);
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(data, new string(chars)));
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Error?.Invoke(this, new TcpErrorEventArgs(ex));
                }
                finally
                {
                    // Runs however the loop ended, whether by cancellation, remote close or error,
                    // so the server always drops the client.
                    await DisconnectAsync(CancellationToken.None).ConfigureAwait(false);
                }
            }

            public async Task SendAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
            {
                // Cancellation while waiting for the lock throws before anything is written.
                await _sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    await _stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    _sendLock.Release();
                }
            }

            public Task SendAsync(string text, CancellationToken cancellationToken = default)
            {
                var data = _encoding.GetBytes(text);
                return SendAsync(data, cancellationToken);
            }

            /// <summary>
            /// Only the first call closes the socket and notifies the server; later calls return at
            /// once. Errors from Close are ignored so the callback still runs.
            /// </summary>
            public Task DisconnectAsync(CancellationToken cancellationToken = default)
            {
                if (_disposed)
                    return Task.CompletedTask;

                _disposed = true;
                try
                {
                    _tcpClient.Close();
                }
                catch { }

                _onClosed(Id);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Disconnects first, so the close callback fires if it has not already, and only then
            /// releases the stream, socket and lock.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                await DisconnectAsync().ConfigureAwait(false);
                _stream.Dispose();
                _tcpClient.Dispose();
                _sendLock.Dispose();
            }
        }
    }
}
