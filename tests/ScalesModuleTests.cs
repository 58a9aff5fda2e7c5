/*
 * The scales plugin in the program: MainView is the host, the plugin is loaded as PluginManager loads
 * it, and each admin item runs through Execute, its pages touched as a user does. The scales are
 * stand-ins: a TcpListener on 127.0.0.1, or a pseudo-terminal for COM mode. Devices.json and
 * Aurora.config are in the temporary documents folder of TestApp.cs.
 */
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Aurora.Views;
using AuroraPlugin;
using IxvaLix.Controls;
using IxvaLix.Utility;
using Microsoft.Win32.SafeHandles;
using ScalesModule;
using ScalesModule.Admin;
using Xunit;
using Sock = System.Net.Sockets;

namespace Aurora.Tests;

/// <summary>
/// Each test writes Devices.json, opens a MainWindow and loads the scales plugin, in one test only
/// after first checking without it. It then drives the admin items or the weight viewer by touch.
/// It checks the saved files, the plugin manager's devices, and what the loopback or
/// pseudo-terminal peer sees.
/// </summary>
public sealed class ScalesModuleTests
{
    /// <summary>
    /// Ten seconds for every accept, read or task wait.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// These must match the drivers' type ids, since definitions are bound to drivers by them and
    /// the model combo is compared against them.
    /// </summary>
    private static readonly Guid ZendaliaId = Guid.Parse("01234567-89AB-CDEF-0123-456789ABCDEF");
    private static readonly Guid BilanciaiId = Guid.Parse("C6D4FE29-16DB-49A5-8182-278AB14059FB");
    private const string Host = "192.168.1.50", Description = "Inbound Scale / Outbound Scale"; // the text boxes' watermarks

    /// <summary>
    /// Reread from disk on every access.
    /// </summary>
    private static List<DeviceDefinition> Saved => AuroraJson.Load<List<DeviceDefinition>>("Devices.json");

    /// <summary>
    /// Every definition is described as "Platform", the caption the selection lists show, and gets
    /// a fresh instance id.
    /// </summary>
    private static DeviceDefinition Scale(Guid typeId, JsonObject settings)
        => new() { TypeId = typeId, InstanceId = Guid.NewGuid(), Description = "Platform", Category = "Scale", Settings = settings };

    /// <summary>
    /// The mode is stored as its int value, the same form the saved settings are checked in.
    /// </summary>
    private static JsonObject Tcp(int port)
        => new() { ["ConnectionMode"] = (int)ConnectionMode.TCP, ["HostNameOrAddress"] = "127.0.0.1", ["Port"] = port };

    /// <summary>Starts the program with these scales in Devices.json, and loads the scales plugin.</summary>
    private static (MainWindow Window, MainView Main) Start(bool loadPlugin, params DeviceDefinition[] scales)
    {
        // Devices.json is written before the window is made, so the program finds these scales
        // when it starts.
        File.Delete(AuroraJson.ResolvePath("Aurora.config"));
        AuroraJson.Save("Devices.json", scales.ToList());
        var window = new MainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var main = (MainView)window.Content!;
        if (loadPlugin)
            LoadPlugin(main);
        return (window, main);
    }

    /// <summary>
    /// Loads, by its file path and with MainView as host, the very assembly the test references.
    /// </summary>
    private static void LoadPlugin(MainView main)
        => ((PluginManager)main.PluginManager).LoadPlugin(typeof(ZendaliaScale).Assembly.Location, main);

    private static void Run(MainView main, string item)
    {
        // Single throws unless exactly one admin item has this name.
        main.PluginManager.AdminItems.Single(a => a.Name == item).Execute(main);
        Dispatcher.UIThread.RunJobs();
    }

    private static List<string> Texts(Window window)
    {
        window.UpdateLayout();
        return window.GetVisualDescendants().OfType<TextBlock>()
            .Where(t => t.IsEffectivelyVisible && t.Text is not null).Select(t => t.Text!).ToList();
    }

    // The last one, so that a key is touched rather than the keyboard's display of what is typed.
    private static void Touch(Window window, string text)
    {
        window.UpdateLayout();
        Touch(window, window.GetVisualDescendants().OfType<TextBlock>().Last(t => t.IsEffectivelyVisible && t.Text == text));
    }

    private static void Touch(Window window, Visual target)
    {
        window.UpdateLayout();
        var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Touches the popup's … button with this tag, then the keys of the text, then ENTER.</summary>
    private static void Keyboard(Window window, string tag, string text)
    {
        // Each character is touched as a key caption, so the text may hold only characters that
        // appear on the keyboard.
        Touch(window, Find<Button>(window, b => (string?)b.Tag == tag));
        foreach (var key in text)
            Touch(window, key.ToString());
        Touch(window, "ENTER");
    }

    private static T Find<T>(Visual root, Func<T, bool>? match = null) where T : Visual
        => root.GetVisualDescendants().OfType<T>().First(match ?? (_ => true));

    private static void Pick(Window window, string description)
    {
        // Selects the scale by its description, then confirms.
        Touch(window, description);
        Touch(window, "OK");
    }

    internal static async Task Until(Func<bool> condition)
    {
        // Polls 500 times at 20 ms, about ten seconds; it is internal so that ScaleTests can use
        // it too.
        for (int i = 0; i < 500 && !condition(); i++)
            await Task.Delay(20);
        Assert.True(condition());
    }

    /// <summary>A scale on TCP, which the device connects to.</summary>
    private static Sock.TcpListener StandIn()
    {
        // Port 0 lets the system choose, and PortOf reads back the port it chose.
        var listener = new Sock.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return listener;
    }

    private static int PortOf(Sock.TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    private static Task<Sock.TcpClient> Accept(Sock.TcpListener listener) => listener.AcceptTcpClientAsync().WaitAsync(Wait);

    private static async Task AssertClosed(Sock.TcpClient peer)
        => Assert.Equal(0, await peer.GetStream().ReadAsync(new byte[1]).AsTask().WaitAsync(Wait));

    /// <summary>
    /// These libc calls limit the COM tests to platforms whose libc exports them.
    /// </summary>
    [DllImport("libc")] private static extern int posix_openpt(int flags);
    [DllImport("libc")] private static extern int grantpt(int fd);
    [DllImport("libc")] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern int ptsname_r(int fd, byte[] name, nint length);

    /// <summary>A scale on a serial line: a pseudo-terminal, whose other end the device opens at the path.</summary>
    internal static FileStream PseudoTerminal(out string path)
    {
        int fd = posix_openpt(0x102); // O_RDWR | O_NOCTTY
        var name = new byte[128];
        // posix_openpt gives a descriptor of 0 or more, and each later call returns 0 on success;
        // ptsname_r fills name with the NUL-terminated path of the other end.
        Assert.True(fd >= 0 && grantpt(fd) == 0 && unlockpt(fd) == 0 && ptsname_r(fd, name, name.Length) == 0);
        // The path is the bytes before the first NUL.
        path = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
        // The stream owns the descriptor and closes it on Dispose; a buffer size of 0 leaves
        // writes unbuffered, so frames reach the terminal at once.
        return new FileStream(new SafeFileHandle(fd, true), FileAccess.ReadWrite, 0);
    }

    [AvaloniaFact]
    public void WithNoDriversOrNoScales_TheItemsSaySo_AndThePluginBringsTwoDriversAndThreeItems()
    {
        // Without the plugin, AddScale finds no driver and says so.
        var (window, main) = Start(loadPlugin: false);
        new AddScale().Execute(main);
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("No scale drivers were found (Category = 'Scale').", Texts(window));
        Touch(window, "OK");

        LoadPlugin(main);
        // Ordinal order puts "B-TEK" first, since '-' sorts before 'i'.
        Assert.Equal(["B-TEK", "Bilanciai Extended"], main.PluginManager.AvailableDevices.Select(d => d.Name).Order(StringComparer.Ordinal));
        Assert.Equal(["Add Scale", "Delete Scale", "Edit Scale"],
            main.PluginManager.AdminItems.Where(a => a.Group == "Scales").Select(a => a.Name).Order());
        // With no scales saved, both items show the same notice and end on OK.
        foreach (var item in new[] { "Edit Scale", "Delete Scale" })
        {
            Run(main, item);
            Assert.Contains("No scales are configured yet.", Texts(window));
            Touch(window, "OK");
        }
        Assert.Same(main.MenuView, main.Content);
        window.Close();
    }

    [AvaloniaFact]
    public void AddScale_OffersBothDriversAndEachModeOnce_WantsAName_SavesOnOk_AndLeavesNoDeviceOnCancel()
    {
        var (window, main) = Start(loadPlugin: true);
        Run(main, "Add Scale");
        // CANCEL removes the device that opening the item had created.
        Touch(window, "CANCEL");
        Assert.Empty(main.PluginManager.Devices);

        Run(main, "Add Scale");
        // Opening the item already adds one device for the preselected model.
        var view = Find<ScaleConfigSettings>(window);
        var combos = view.GetVisualDescendants().OfType<ComboBox>().ToList();
        var models = combos[0].Items.Cast<IDevice>().ToList();
        Assert.Equal(["B-TEK", "Bilanciai Extended"], models.Select(m => m.Name).Order(StringComparer.Ordinal));
        var other = models.Single(m => m.Id != view.Vm.Device.Id);
        // Choosing the other model replaces that device, so there is still one device, now of the
        // new type.
        combos[0].SelectedItem = other;
        Assert.Same(view.Vm.Device, Assert.Single(main.PluginManager.Devices));
        Assert.Equal(other.Id, view.Vm.Device.Id);

        // Each connection mode is offered once, COM before TCP.
        Assert.Equal([ConnectionMode.COM, ConnectionMode.TCP], combos[1].Items.Cast<ConnectionMode>());
        combos[1].SelectedItem = ConnectionMode.TCP;
        Find<TextBox>(view, t => t.Watermark == Host).Text = "127.0.0.1";
        // The port is typed through the popup keyboard, while the host is set directly on the text
        // box.
        Keyboard(window, "PORT", "4712");
        var description = Find<TextBox>(view, t => t.Watermark == Description);
        // With the description emptied, OK shows Missing Name; dismissing that leaves the popup
        // open and nothing saved.
        description.Text = "";

        Touch(window, "OK");
        Assert.Contains("Missing Name", Texts(window));
        Touch(window, "OK");
        Assert.IsType<PopupView>(main.Content);
        Assert.Empty(Saved);

        Keyboard(window, "DESC", "INBOUND");
        Assert.Equal("INBOUND", description.Text);
        Touch(window, "OK");
        var saved = Assert.Single(Saved);
        Assert.Equal((other.Id, "INBOUND", "Scale"), (saved.TypeId, saved.Description, saved.Category));
        // The settings hold the host, the typed port and the mode as an int.
        Assert.Equal(("127.0.0.1", 4712, (int)ConnectionMode.TCP),
            ((string?)saved.Settings["HostNameOrAddress"], (int?)saved.Settings["Port"], (int?)saved.Settings["ConnectionMode"]));
        window.Close();
    }

    [AvaloniaFact]
    public async Task EditScale_ShowsTheSavedSettings_SavesANewPortOrModel_ListsTheDeviceOnce_AndStopsTheOldModel()
    {
        using var standIn = StandIn();
        // The scale is saved with port 5000, then moved to the listener's port so that the later
        // start can connect.
        var (window, main) = Start(loadPlugin: true, Scale(ZendaliaId, Tcp(5000)));
        Run(main, "Edit Scale");
        Assert.Contains("Select Scale", Texts(window));
        Pick(window, "Platform");
        var view = Find<ScaleConfigSettings>(window);
        var port = Find<NumericUpDown>(view);
        Assert.Equal(("Platform", "127.0.0.1", 5000m, ZendaliaId), (Find<TextBox>(view, t => t.Watermark == Description).Text,
            Find<TextBox>(view, t => t.Watermark == Host).Text, port.Value, ((IDevice)Find<ComboBox>(view).SelectedItem!).Id));
        port.Value = PortOf(standIn);
        Touch(window, "OK");
        Assert.Equal(PortOf(standIn), (int?)Assert.Single(Saved).Settings["Port"]);
        // Saving an edit updates the one device rather than adding a second.
        Assert.Single(main.PluginManager.Devices);

        // The scale is running, as after a start, when its model changes.
        await main.PluginManager.StartAllDevicesAsync();
        // The started Zendalia driver connects to the listener.
        using var peer = await Accept(standIn);
        Run(main, "Edit Scale");
        Pick(window, "Platform");
        // Changing the model to Bilanciai replaces the running Zendalia device, whose connection
        // must then close.
        Find<ComboBox>(window).SelectedItem = main.PluginManager.AvailableDevices.Single(d => d.Id == BilanciaiId);
        Touch(window, "OK");
        Assert.Equal(BilanciaiId, Assert.Single(Saved).TypeId);
        Assert.IsType<BilanciaiExtendedScale>(Assert.Single(main.PluginManager.Devices));
        await AssertClosed(peer);
        window.Close();
    }

    [AvaloniaFact]
    public async Task DeleteScale_NoKeepsTheScale_YesRemovesItsDefinitionAndStopsItsDevice()
    {
        using var standIn = StandIn();
        var (window, main) = Start(loadPlugin: true, Scale(ZendaliaId, Tcp(PortOf(standIn))));
        // The devices are loaded and started as at program start, so deleting must also stop a
        // running device.
        main.PluginManager.LoadAllDevices(main);
        await main.PluginManager.StartAllDevicesAsync();
        using var peer = await Accept(standIn);

        Run(main, "Delete Scale");
        Pick(window, "Platform");
        Assert.Contains("Delete scale: Platform?", Texts(window));
        // NO keeps both the saved definition and the device.
        Touch(window, "NO");
        Assert.Single(Saved);
        Assert.Single(main.PluginManager.Devices);

        Run(main, "Delete Scale");
        Pick(window, "Platform");
        Touch(window, "YES");
        // Polled, since the definition may be saved after the touch returns.
        await Until(() => Saved.Count == 0);
        Assert.Empty(main.PluginManager.Devices);
        await AssertClosed(peer);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ScaleKey_ChoosesAComScale_WhoseGrossAndTareFollowItsFrames_AndWhichTheNextStartStartsAndShows()
    {
        using var com = PseudoTerminal(out var path);
        var scale = Scale(BilanciaiId, new JsonObject { ["ConnectionMode"] = (int)ConnectionMode.COM, ["PortName"] = path });
        var (window, main) = Start(loadPlugin: true, scale);
        main.PluginManager.LoadAllDevices(main);
        var device = main.PluginManager.Devices.Single();

        // The weight viewer's button opens the scale selection.
        Touch(window, Find<Button>(main.MenuView.FindControl<WeightViewerControl>("WeightViewer")!));
        Touch(window, "Platform");
        // The only scale is preselected by its instance id before OK is touched.
        Assert.Equal(device.InstanceId, Find<ScaleSelectionView>(window).SelectedScaleInstanceId);
        Touch(window, "OK");
        // OK starts the chosen scale on its pseudo-terminal.
        await Until(() => device.IsConnected);
        com.Write("01    12.50      0.25    B\r"u8); // Bilanciai: net 2-10, tare 13-20, status 25
        // Gross is net plus tare: 12.50 + 0.25 shows as 12.75, and 20.00 + 1.50 as 21.50.
        await Until(() => Texts(window).Contains("Gross 12.75 lb"));
        Assert.Contains("Tare 0.25 lb", Texts(window));
        com.Write("01    20.00      1.50    B\r"u8);
        await Until(() => Texts(window).Contains("Gross 21.50 lb") && Texts(window).Contains("Tare 1.50 lb"));
        await device.StopAsync();
        window.Close();

        // The next start finds the plugin as ScalesModule.apl beside the program, as Aurora's build leaves it.
        var plugin = Path.Combine(AppContext.BaseDirectory, "ScalesModule.apl");
        File.Copy(typeof(ZendaliaScale).Assembly.Location, plugin, true);
        // The file is deleted as soon as the constructor returns, so the plugin has to be found
        // during construction.
        try { window = new MainWindow(); } finally { File.Delete(plugin); }
        window.Show();
        // The new window starts the scale from the saved files, and it connects without any touch.
        device = ((MainView)window.Content!).PluginManager.Devices.Single();
        await Until(() => device.IsConnected);
        // 3.00 + 0.50 gives the shown 3.50.
        com.Write("01     3.00      0.50    B\r"u8);
        await Until(() => Texts(window).Contains("Gross 3.50 lb"));
        await device.StopAsync();
        window.Close();
    }

    [AvaloniaFact]
    public async Task EnableServer_IsACheckBox_WithWhichAClientOfTheListenPortReceivesTheFrames()
    {
        using var standIn = StandIn();
        var (window, main) = Start(loadPlugin: true, Scale(ZendaliaId, Tcp(PortOf(standIn))));
        Run(main, "Edit Scale");
        Pick(window, "Platform");
        var view = Find<ScaleConfigSettings>(window);
        Touch(window, Find<CheckBox>(view, c => (string?)c.Content == "Enable Server"));
        // Opening and stopping a listener yields a port number that is free for the driver's
        // server.
        var probe = StandIn();
        int listenPort = PortOf(probe);
        probe.Stop();
        // The last NumericUpDown in the view is the listen port.
        view.GetVisualDescendants().OfType<NumericUpDown>().Last().Value = listenPort;
        Touch(window, "OK");
        var settings = Assert.Single(Saved).Settings;
        Assert.Equal((true, listenPort), ((bool?)settings["EnableServer"], (int?)settings["ListenPort"]));

        await main.PluginManager.StartAllDevicesAsync();
        using var scale = await Accept(standIn);
        using var client = new Sock.TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, listenPort).WaitAsync(Wait);
        var frame = "1 0001234LG \r"u8.ToArray();
        for (int i = 0; i < 50 && client.Available == 0; i++) // until the server has taken the client in
        {
            // The frame is sent again every 100 ms, up to 50 times, because a frame sent before
            // the server takes the client in reaches no one.
            await scale.GetStream().WriteAsync(frame);
            await Task.Delay(100);
        }
        var received = new byte[frame.Length];
        // Only one frame's length is read, so frames repeated by the loop do not affect the check.
        await client.GetStream().ReadExactlyAsync(received).AsTask().WaitAsync(Wait);
        Assert.Equal(frame, received);
        await main.PluginManager.StopAllDevicesAsync();
        window.Close();
    }
}
