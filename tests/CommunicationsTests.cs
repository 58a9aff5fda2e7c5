/*
 * Exercises the TcpClient and TcpServer of IxvaLix.Communications against raw loopback sockets,
 * which stand for the other end of each connection. The static helpers bound every connect, read
 * and channel wait by Wait, so a missing event fails a test instead of hanging it. Received
 * gathers the text of DataReceived chunks across connections and lets a test wait for the exact
 * total. The client tests cover sending and receiving, peer close, reconnecting from inside the
 * Disconnected handler, and a close racing a disconnect. The server test covers rejection,
 * broadcast, sending by id, stopping and restarting on the same port.
 */
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Channels;
using IxvaLix.Communications;
using Xunit;
using Sock = System.Net.Sockets;

namespace Aurora.Tests;

public class CommunicationsTests
{
    internal static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Binding port 0 lets the system choose a free loopback port; the probe is stopped so the
    /// server under test can bind that port itself.
    /// </summary>
    internal static int FreePort()
    {
        var probe = new Sock.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    internal static async Task<Sock.TcpClient> ConnectAsync(int port)
    {
        var peer = new Sock.TcpClient();
        await peer.ConnectAsync(IPAddress.Loopback, port).WaitAsync(Wait);
        return peer;
    }

    /// <summary>
    /// ReadExactlyAsync collects bytes until length have arrived, so writes sent separately, e.g.
    /// "ab" then "c", come back as one string "abc".
    /// </summary>
    internal static async Task<string> ReadTextAsync(Sock.TcpClient peer, int length)
    {
        var buffer = new byte[length];
        await peer.GetStream().ReadExactlyAsync(buffer).AsTask().WaitAsync(Wait);
        return Encoding.UTF8.GetString(buffer);
    }

    /// <summary>
    /// A read that returns 0 bytes means the other side closed the connection; a read that returns
    /// data, or none within Wait, fails the assertion.
    /// </summary>
    internal static async Task AssertClosedAsync(Sock.TcpClient peer) =>
        Assert.Equal(0, await peer.GetStream().ReadAsync(new byte[1]).AsTask().WaitAsync(Wait));

    internal static async Task<T> NextAsync<T>(Channel<T> channel) =>
        await channel.Reader.ReadAsync().AsTask().WaitAsync(Wait);

    [Fact]
    public async Task TcpClient_SendsReceivesAndReportsPeerClose()
    {
        var listener = new Sock.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var client = new TcpClient();
            var received = new Received();
            var disconnected = Channel.CreateUnbounded<bool>();
            client.DataReceived += (_, e) => received.Add(e.Text);
            client.Disconnected += (_, _) => disconnected.Writer.TryWrite(true);
            // Before any connect, SendAsync must refuse with InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => client.SendAsync("early"));

            // The accept is started before the connect so the listener's side of this connection
            // can be awaited afterwards.
            var accept = listener.AcceptTcpClientAsync();
            await client.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port).WaitAsync(Wait);
            using var peer = await accept.WaitAsync(Wait);
            await client.SendAsync("ab");
            await client.SendAsync(new byte[] { (byte)'c' });
            Assert.Equal("abc", await ReadTextAsync(peer, 3));

            await peer.GetStream().WriteAsync("pong"u8.ToArray());
            await received.WaitForAsync("pong");

            // Closing from the peer's side must raise Disconnected, after which the client reports
            // itself unconnected and refuses to send again.
            peer.Close();
            await NextAsync(disconnected);
            Assert.False(client.IsConnected);
            await Assert.ThrowsAsync<InvalidOperationException>(() => client.SendAsync("late"));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task TcpClient_ConnectsAgainAfterACancelledConnectAndFromItsDisconnectedHandler()
    {
        var listener = new Sock.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new TcpClient();
            // A token that is already cancelled must stop the connect; ThrowsAny also admits
            // subclasses such as TaskCanceledException. The same client is then used for the rest
            // of the test.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(
                () => client.ConnectAsync("127.0.0.1", port, new CancellationToken(true)));

            var received = new Received();
            int disconnects = 0, errors = 0;
            Task? reconnect = null;
            client.DataReceived += (_, e) => received.Add(e.Text);
            client.Error += (_, _) => Interlocked.Increment(ref errors);
            // Only the first Disconnected reconnects, and it blocks inside the handler until that
            // connect is done, so the second connection exists before the first disconnect's
            // handling returns.
            client.Disconnected += (_, _) =>
            {
                if (Interlocked.Increment(ref disconnects) == 1)
                    (reconnect = client.ConnectAsync("127.0.0.1", port)).Wait(Wait);
            };
            var accept = listener.AcceptTcpClientAsync();
            await client.ConnectAsync("127.0.0.1", port).WaitAsync(Wait);
            using var first = await accept.WaitAsync(Wait);
            await first.GetStream().WriteAsync("a"u8.ToArray());
            await received.WaitForAsync("a");

            // The receive loop of the first connection, once it has ended, must not have torn down
            // the second one.
            var firstLoop = (Task)typeof(TcpClient).GetField("_receiveLoopTask",
                BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(client)!;
            accept = listener.AcceptTcpClientAsync();
            await client.DisconnectAsync();
            await reconnect!.WaitAsync(Wait);
            // WhenAny completes once firstLoop has ended, whether it faulted or not, so awaiting
            // it never rethrows the loop's exception.
            await Task.WhenAny(firstLoop).WaitAsync(Wait);
            using var second = await accept.WaitAsync(Wait);
            await second.GetStream().WriteAsync("x"u8.ToArray());
            // Received keeps text across connections, so "ax" means "a" from the first connection
            // followed by "x" from the second.
            await received.WaitForAsync("ax");
            await client.SendAsync("y");
            Assert.Equal("y", await ReadTextAsync(second, 1));
            // One Disconnected so far, no Error, and the reconnected client still connected.
            Assert.Equal((1, 0, true), (Volatile.Read(ref disconnects), Volatile.Read(ref errors), client.IsConnected));

            // The second connection, made before the handler returned, still ends on a disconnect.
            var secondLoop = (Task)typeof(TcpClient).GetField("_receiveLoopTask",
                BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(client)!;
            await client.DisconnectAsync();
            await Task.WhenAny(secondLoop).WaitAsync(Wait);
            await AssertClosedAsync(second);
            // The second DisconnectAsync adds exactly one more Disconnected and closes the socket.
            Assert.Equal((2, 0, false), (Volatile.Read(ref disconnects), Volatile.Read(ref errors), client.IsConnected));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task TcpClient_RaisesDisconnectedOnce_WhenThePeerClosesAsTheUserDisconnects()
    {
        var listener = new Sock.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port, twice = 0;
            // Each run races peer.Close against DisconnectAsync; spin = i % 50 * 100 delays the
            // disconnect by 0, 100, up to 4900 spins, e.g. i = 73 gives 2300, so the 400 runs
            // cover 50 different offsets eight times each.
            for (int i = 0; i < 400; i++)
            {
                var client = new TcpClient();
                int disconnects = 0;
                client.Disconnected += (_, _) => Interlocked.Increment(ref disconnects);
                var accept = listener.AcceptTcpClientAsync();
                await client.ConnectAsync("127.0.0.1", port).WaitAsync(Wait);
                using var peer = await accept.WaitAsync(Wait);
                // Both tasks block on one event so they start as close together as possible once
                // it is set.
                var go = new ManualResetEventSlim();
                int spin = i % 50 * 100;
                var close = Task.Run(() => { go.Wait(); peer.Close(); });
                var disconnect = Task.Run(() => { go.Wait(); Thread.SpinWait(spin); return client.DisconnectAsync(); });
                go.Set();
                await Task.WhenAll(close, disconnect).WaitAsync(Wait);
                // The short delay gives a late second Disconnected time to arrive; twice counts
                // runs where the count is not exactly one, either zero or more than one.
                await Task.Delay(5);
                if (Volatile.Read(ref disconnects) != 1)
                    twice++;
            }
            Assert.Equal(0, twice);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task TcpServer_AcceptsRejectsBroadcastsAndSendsById()
    {
        int port = FreePort();
        await using var server = new TcpServer();
        var errors = new List<Exception>();
        var connected = Channel.CreateUnbounded<ITcpServerClient>();
        var disconnected = Channel.CreateUnbounded<Guid>();
        var received = new Received();
        var senders = new HashSet<Guid>();
        bool rejectNext = true;
        server.Error += (_, e) => { lock (errors) errors.Add(e.Exception); };
        // The handler hands out rejectNext and then clears it, so only the first connecting client
        // is rejected.
        server.ClientConnecting += (_, e) => { e.Reject = rejectNext; rejectNext = false; };
        server.ClientConnected += (_, e) => connected.Writer.TryWrite(e.Client);
        server.ClientDisconnected += (_, e) => disconnected.Writer.TryWrite(e.Client.Id);
        server.ClientDataReceived += (_, e) => { lock (senders) senders.Add(e.Client.Id); received.Add(e.Text); };
        await server.StartAsync(port);

        using var rejected = await ConnectAsync(port);
        // The rejected socket is closed by the server, and the next ClientConnected belongs to a;
        // the port check below confirms this by matching a's local port.
        await AssertClosedAsync(rejected);
        using var a = await ConnectAsync(port);
        var clientA = await NextAsync(connected);
        using var b = await ConnectAsync(port);
        var clientB = await NextAsync(connected);
        Assert.Equal(((IPEndPoint)a.Client.LocalEndPoint!).Port, ((IPEndPoint)clientA.RemoteEndPoint).Port);
        Assert.Equal(2, server.Clients.Count);

        await a.GetStream().WriteAsync("hi"u8.ToArray());
        await received.WaitForAsync("hi");
        // Only A has sent data so far, so A alone must appear as a sender.
        lock (senders) Assert.Equal(new[] { clientA.Id }, senders);

        await server.BroadcastAsync("all");
        Assert.Equal("all", await ReadTextAsync(a, 3));
        Assert.Equal("all", await ReadTextAsync(b, 3));
        Assert.True(await server.SendToClientAsync(clientB.Id, "b"));
        // An id that matches no client gives false instead of throwing.
        Assert.False(await server.SendToClientAsync(Guid.NewGuid(), "x"));
        Assert.Equal("b", await ReadTextAsync(b, 1));

        a.Close();
        // Closing a removes A from Clients and leaves only B.
        Assert.Equal(clientA.Id, await NextAsync(disconnected));
        Assert.Equal(clientB.Id, Assert.Single(server.Clients).Id);

        await server.StopAsync();
        // StopAsync raises ClientDisconnected for each client still connected, here B, and closes
        // its socket.
        Assert.Equal(clientB.Id, await NextAsync(disconnected));
        await AssertClosedAsync(b);
        Assert.False(server.IsRunning);

        // Stopped after the caller's token ended it, the server lets the port go for the next start.
        using (var cts = new CancellationTokenSource())
        {
            await server.StartAsync(port, cts.Token);
            cts.Cancel();
            await server.StopAsync();
        }
        await server.StartAsync(port);
        Assert.True(server.IsRunning);
        // Any Error event during the test counts as a failure.
        lock (errors) Assert.Empty(errors);
    }
}

/// <summary>Collects the text of received chunks and waits until it equals what is expected.</summary>
internal sealed class Received
{
    private readonly StringBuilder _text = new();
    /// <summary>
    /// RunContinuationsAsynchronously keeps SetResult in Add from running a waiter's continuation
    /// inline on the thread that called Add.
    /// </summary>
    private TaskCompletionSource _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Each Add swaps in a fresh completion source under the lock and completes the old one outside
    /// it, waking every current waiter once; null text appends nothing but still wakes them.
    /// </summary>
    public void Add(string? text)
    {
        TaskCompletionSource changed;
        lock (_text)
        {
            _text.Append(text);
            changed = _changed;
            _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }
        changed.SetResult();
    }

    /// <summary>
    /// The whole text must equal expected, not merely contain it, so text beyond expected never
    /// matches and ends in the timeout. The task to await is taken under the same lock as the
    /// check, so an Add between the check and the await completes that task and is not missed.
    /// </summary>
    public async Task WaitForAsync(string expected)
    {
        using var timeout = new CancellationTokenSource(CommunicationsTests.Wait);
        while (true)
        {
            Task changed;
            lock (_text)
            {
                if (_text.ToString() == expected)
                    return;
                changed = _changed.Task;
            }
            try
            {
                await changed.WaitAsync(timeout.Token);
            }
            catch (OperationCanceledException)
            {
                // On timeout this assertion fails and shows the expected and actual text; if the
                // text matched just then, the next pass of the loop returns.
                lock (_text) Assert.Equal(expected, _text.ToString());
            }
        }
    }
}
