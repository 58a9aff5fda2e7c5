/*
 * Exercises the ScalesModule drivers without any window, with NullHost as a host whose every call
 * returns null. One test relays frames between a TCP scale peer and a client of the driver's own
 * server. Another drops the line in COM and TCP mode and checks that the driver connects again
 * when asked. A theory feeds raw chunks straight into the private ProcessData under a
 * comma-decimal culture. Wait, FreePort, Received and the socket helpers come from
 * CommunicationsTests through the using static; Until and PseudoTerminal come from
 * ScalesModuleTests.
 */
using System.Globalization;
using System.Net;
using System.Reflection;
using AuroraPlugin;
using ScalesModule;
using Xunit;
using static Aurora.Tests.CommunicationsTests;
using Sock = System.Net.Sockets;

namespace Aurora.Tests;

/// <summary>A host that does nothing: the drivers only keep it.</summary>
public class NullHost : DispatchProxy
{
    public static readonly IHostInterface Instance = Create<IHostInterface, NullHost>();

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => null;
}

public class ScaleTests
{
    [Fact]
    public async Task ZendaliaScale_InTcpMode_RelaysBetweenScaleAndServerClients()
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        var scalePeer = new Sock.TcpListener(IPAddress.Loopback, 0);
        scalePeer.Start();
        int listenPort = FreePort();
        var scale = new ZendaliaScale(NullHost.Instance)
        {
            ConnectionMode = ConnectionMode.TCP,
            HostNameOrAddress = "127.0.0.1",
            Port = ((IPEndPoint)scalePeer.LocalEndpoint).Port,
            EnableServer = true,
            ListenPort = listenPort
        };
        var fromScale = new Received();
        var fromClient = new Received();
        scale.DataReceived += (_, e) => fromScale.Add(e.Text);
        scale.ClientDataReceived += (_, e) => fromClient.Add(e.Text);
        try
        {
            // Accepting starts before StartAsync so that the driver's connection is not missed.
            var accept = scalePeer.AcceptTcpClientAsync();
            await scale.StartAsync().WaitAsync(Wait);
            Assert.True(scale.IsConnected);
            using var device = await accept.WaitAsync(Wait);
            using var upstream = await ConnectAsync(listenPort);

            // Data from the upstream client also proves the server has registered it.
            await upstream.GetStream().WriteAsync("Z\r"u8.ToArray());
            await fromClient.WaitForAsync("Z\r");

            // The 13-byte frame reaches DataReceived and is passed unchanged to the upstream
            // client; its seven-digit field 0001234 gives a gross of 1234.
            await device.GetStream().WriteAsync("1 0001234LG \r"u8.ToArray());
            await fromScale.WaitForAsync("1 0001234LG \r");
            Assert.Equal("1 0001234LG \r", await ReadTextAsync(upstream, 13));
            Assert.Equal(1234m, scale.Gross);

            // Stopping closes both the line to the scale and the server's client connection.
            await scale.StopAsync().WaitAsync(Wait);
            Assert.False(scale.IsConnected);
            await AssertClosedAsync(device);
            await AssertClosedAsync(upstream);
        }
        finally
        {
            scalePeer.Stop();
        }
    }

    [Theory]
    [InlineData(ConnectionMode.COM)]
    [InlineData(ConnectionMode.TCP)]
    public async Task AScaleWhoseLineDrops_IsNotConnected_AndConnectsAgain(ConnectionMode mode)
    {
        var scalePeer = new Sock.TcpListener(IPAddress.Loopback, 0);
        scalePeer.Start();
        var scale = new ZendaliaScale(NullHost.Instance)
        {
            ConnectionMode = mode,
            HostNameOrAddress = "127.0.0.1",
            Port = ((IPEndPoint)scalePeer.LocalEndpoint).Port
        };
        // The scale's end of the line: a pseudo-terminal whose other end the device opens, or the accepted connection.
        async Task<Stream> Plug()
        {
            if (mode == ConnectionMode.COM)
            {
                var com = ScalesModuleTests.PseudoTerminal(out var path);
                scale.PortName = path;
                Assert.True(await scale.ConnectAsync().WaitAsync(Wait));
                return com;
            }
            var accept = scalePeer.AcceptTcpClientAsync();
            Assert.True(await scale.ConnectAsync().WaitAsync(Wait));
            return (await accept.WaitAsync(Wait)).GetStream();
        }
        try
        {
            var line = await Plug();
            await line.WriteAsync("1 0000100LG \r"u8.ToArray());
            await ScalesModuleTests.Until(() => scale.Gross == 100);
            // Disposing this end drops the line; the driver has to notice on its own, with no call
            // from the test.
            line.Dispose();
            await ScalesModuleTests.Until(() => !scale.IsConnected);

            // Plug calls ConnectAsync again on the same driver, and frames are read as before.
            line = await Plug();
            await line.WriteAsync("1 0000200LG \r"u8.ToArray());
            await ScalesModuleTests.Until(() => scale.Gross == 200);
            await scale.StopAsync().WaitAsync(Wait);
            line.Dispose();
        }
        finally
        {
            scalePeer.Stop();
        }
    }

    private const string Bilanciai = "01    12.50      0.25    @\r"; // net 2-10, tare 13-20, status 25 (0x02 clear: motion)

    /// <summary>
    /// Each row gives a driver, its chunks, and the expected gross, tare, units, state and motion.
    /// In the second row both frames are read and the last one wins. In the third and fifth rows
    /// the second frame holds a non-digit, so the first frame's values stay. Bilanciai's gross is
    /// net plus tare: 12.50 + 0.25 = 12.75.
    /// </summary>
    public static TheoryData<string, string[], string, string, string, ScaleState, bool> Frames => new()
    {
        // Zendalia: id, sign, 7-digit weight, unit, G/N, motion. Chunks are joined and split at CR.
        { "Zendalia", ["1-00", "00.75KNM\r\n"], "-0.75", "0", "kg", ScaleState.OK, true },
        { "Zendalia", ["1 0000100LGZ\r", "\n1 0000200KGO\r"], "200", "0", "kg", ScaleState.Overload, false },
        { "Zendalia", ["1 0000100LG \r", "1 00x0200KNU\r"], "100", "0", "lb", ScaleState.OK, false },
        { "Bilanciai", [Bilanciai], "12.75", "0.25", "lb", ScaleState.OK, true },
        { "Bilanciai", [Bilanciai, Bilanciai.Replace("12.50", "12.5x")], "12.75", "0.25", "lb", ScaleState.OK, true },
    };

    [Theory]
    [MemberData(nameof(Frames))]
    public void Frames_SetValuesFromEachDriverLayout(string driver, string[] chunks, string gross, string tare,
        string units, ScaleState status, bool motion)
    {
        BaseScale scale = driver == "Zendalia"
            ? new ZendaliaScale(NullHost.Instance)
            : new BilanciaiExtendedScale(NullHost.Instance);
        // The method is found by name, so renaming it makes this null and the test fails on
        // Invoke.
        var processData = typeof(BaseScale).GetMethod("ProcessData", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var commaDecimals = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        commaDecimals.NumberFormat.NumberDecimalSeparator = ",";
        commaDecimals.NumberFormat.NumberGroupSeparator = ".";
        var culture = CultureInfo.CurrentCulture;
        // With "," as decimal separator and "." as group separator, a parse by the current culture
        // would read "12.50" as 1250, so the drivers must parse independently of it.
        CultureInfo.CurrentCulture = commaDecimals;
        try
        {
            foreach (var chunk in chunks)
                processData.Invoke(scale, [chunk]);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // IsStable is expected to be the opposite of Motion in every row.
        Assert.Equal((decimal.Parse(gross, CultureInfo.InvariantCulture), decimal.Parse(tare, CultureInfo.InvariantCulture),
                units, status, motion, !motion),
            (scale.Gross, scale.Tare, scale.Units, scale.Status, scale.Motion, scale.IsStable));
    }
}
