/*
 * Manages one outgoing TCP connection. ConnectAsync connects on the thread pool, raises Connected
 * and then starts a background receive loop. That loop raises DataReceived for each chunk read
 * and, when it ends by itself, calls DisconnectAsync. DisconnectAsync tears down the stream and
 * socket, clears them and raises Disconnected. Because the socket field goes back to null, the
 * same instance can connect again after a disconnect or a failed attempt.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxvaLix.Communications
{
    public sealed class TcpClient : ITcpClient
    {
        private readonly Encoding _encoding;
        private System.Net.Sockets.TcpClient? _tcpClient;
        private NetworkStream? _stream;
        private string? _host;
        private int _port;
        private CancellationTokenSource? _receiveCts;
        private Task? _receiveLoopTask;
        private bool _disposed;

        public TcpClient(Encoding? encoding = null)
        {
            _encoding = encoding ?? Encoding.UTF8;
        }

        /// <summary>
        /// False before connecting and after DisconnectAsync, because the socket field is then
        /// null.
        /// </summary>
        public bool IsConnected => _tcpClient?.Connected == true && !_disposed;

        public EndPoint? RemoteEndPoint => _tcpClient?.Client.RemoteEndPoint;

        public event EventHandler? Connected;
        public event EventHandler? Disconnected;
        public event EventHandler<DataReceivedEventArgs>? DataReceived;
        public event EventHandler<TcpErrorEventArgs>? Error;

        /// <summary>
        /// Throws when a socket already exists, including while an earlier attempt is still
        /// connecting. On failure the fields are reset, Error is raised and the exception is
        /// rethrown to the awaiting caller, so a retry is possible. Events fire on a thread-pool
        /// thread.
        /// </summary>
        public Task ConnectAsync(string host, int port, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();

            if (_tcpClient is not null)
                throw new InvalidOperationException("Client already connected.");
            _host = host;
            _port = port;
            _tcpClient = new System.Net.Sockets.TcpClient();

            return Task.Run(async () =>
            {
                try
                {
                    await _tcpClient.ConnectAsync(host, port, cancellationToken).ConfigureAwait(false);
                    _stream = _tcpClient.GetStream();

                    Connected?.Invoke(this, EventArgs.Empty);

                    // Started after Connected, so Connected handlers finish before any
                    // DataReceived.
                    StartReceiveLoop();
                }
                catch (Exception ex)
                {
                    _tcpClient?.Dispose();
                    _tcpClient = null;
                    _stream = null;
                    Error?.Invoke(this, new TcpErrorEventArgs(ex));
                    throw;
                }
            });
        }

        /// <summary>
        /// Returns at once when there is no socket, so Disconnected fires once per connection; the
        /// socket is taken in one step, so of a user call and the receive loop's call at the same
        /// time only one goes on. The receive loop does not call it after a user disconnect, which
        /// cancels the loop first.
        /// </summary>
        public Task DisconnectAsync(CancellationToken cancellationToken = default)
        {
            var tcpClient = Interlocked.Exchange(ref _tcpClient, null);
            if (tcpClient is null)
                return Task.CompletedTask;

            // Cancelled first so the pending read in the receive loop stops.
            var receiveCts = _receiveCts;
            _receiveCts = null;
            receiveCts?.Cancel();

            try
            {
                _stream?.Dispose();
            }
            catch { }

            try
            {
                tcpClient.Close();
                tcpClient.Dispose();
            }
            catch { }

            _stream = null;

            // Raised after the fields are cleared, so handlers see IsConnected as false and may
            // call ConnectAsync again; the token source disposed after it is this connection's.
            Disconnected?.Invoke(this, EventArgs.Empty);

            receiveCts?.Dispose();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Throws InvalidOperationException until a connect succeeds and again after a disconnect.
        /// </summary>
        public async Task SendAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default)
        {
            if (_stream is null)
                throw new InvalidOperationException("Not connected.");

            await _stream.WriteAsync(data, cancellationToken).ConfigureAwait(false);
        }

        public Task SendAsync(string text, CancellationToken cancellationToken = default)
        {
            var data = _encoding.GetBytes(text);
            return SendAsync(data, cancellationToken);
        }

        /// <summary>
        /// Uses the same scheme as the server side: reads of up to 4096 bytes, one copied chunk per
        /// event, and one decoder for the connection, so a character split across two reads comes
        /// whole in the second chunk's text.
        /// </summary>
        private void StartReceiveLoop()
        {
            _receiveCts = new CancellationTokenSource();
            var token = _receiveCts.Token;

            _receiveLoopTask = Task.Run(async () =>
            {
                var buffer = new byte[4096];
                var decoder = _encoding.GetDecoder();

                try
                {
                    if (_stream is null)
                        return;

                    while (!token.IsCancellationRequested && !_disposed && _tcpClient?.Connected == true)
                    {
                        var read = await _stream.ReadAsync(buffer.AsMemory(0, buffer.Length), token)
                            .ConfigureAwait(false);

                        if (read == 0)
                            break; // remote closed

                        // raise event
                        var data = new byte[read];
                        Buffer.BlockCopy(buffer, 0, data, 0, read);
                        var chars = new char[decoder.GetCharCount(data, 0, read)];
                        decoder.GetChars(data, 0, read, chars, 0);
                        DataReceived?.Invoke(this, new DataReceivedEventArgs(data, new string(chars)));
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // A user disconnect can also end the read with the stream already disposed.
                    if (!token.IsCancellationRequested)
                        Error?.Invoke(this, new TcpErrorEventArgs(ex));
                }
                finally
                {
                    // Tears the connection down when the loop ends by itself; after a user disconnect
                    // the connection may already be a new one.
                    if (!token.IsCancellationRequested)
                        await DisconnectAsync().ConfigureAwait(false);
                }
            }, token);
        }
        
        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(TcpClient));
        }
    }
}
