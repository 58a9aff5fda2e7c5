/*
 * The Unattended controller as the program runs it: loaded by MainView's PluginManager from the 005
 * assembly, selected, and run as MainView runs the selected controller, against a KioskServer stand-in
 * on a free port of 127.0.0.1. The pages are touched as a user does; what reaches the server is read
 * from the lines it prints for the test's own station ("< STATION: Call(...)").
 */
using System.Collections.Concurrent;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Aurora.Views;
using AuroraUnattended;
using IxvaLix.Controls;
using Xunit;

namespace Aurora.Tests;

public sealed class UnattendedControllerTests
{
    /// <summary>
    /// Shared by all tests; each test matches only lines carrying its own random station name. The
    /// concurrent queue lets writers on any thread add lines while Until reads them.
    /// </summary>
    private static readonly ConcurrentQueue<string> Printed = new();

    /// <summary>
    /// Runs once, before the class is first used, so every test shares a single Tee around the
    /// console writer.
    /// </summary>
    static UnattendedControllerTests() => Console.SetOut(new Tee(Console.Out));

    [AvaloniaFact]
    public async Task Menu_ShowsTheItems_AndTheTouchedOneCompletesTheStepWithItsValue_ThenTheBlockingMessage()
    {
        using var kiosk = new Kiosk();
        var image = Path.GetTempFileName();
        File.WriteAllBytes(image, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
        kiosk.Run();
        // Waiting for Login first ensures the server knows the station before any command is sent.
        Assert.Equal($"Login(Station={kiosk.Station})", await kiosk.Called("Login"));

        // Items are separated by ';', each written as caption=value with an optional third part
        // giving an image path.
        kiosk.Server.Command($"menu Coffee=1={image};Tea=2");
        await kiosk.Shown("Coffee", "Tea");
        // Item 0 is Coffee; its image must load as a Bitmap, and the next line checks that a
        // visible Image shows that same bitmap.
        var coffee = Assert.IsAssignableFrom<Bitmap>(kiosk.Main.MenuView.MenuItems[0].Image);
        Assert.Contains(kiosk.Window.GetVisualDescendants().OfType<Image>(), i => i.IsEffectivelyVisible && i.Source == coffee);
        kiosk.Touch("Tea");
        // Touching Tea sends its value, 2, not its caption.
        Assert.Equal("CompleteStep(Entry=2)", await kiosk.Called("CompleteStep"));
        // "Please wait" is the BlockingMessage set in the Kiosk constructor.
        await kiosk.Shown("Please wait");
        File.Delete(image);
    }

    [AvaloniaFact]
    public async Task Confirm_ShowsTheItems_AndOkIsConfirmed()
    {
        using var kiosk = new Kiosk();
        kiosk.Run();
        await kiosk.Called("Login");

        // The title comes before '|' and the name=value pairs after it, each shown as its own
        // text.
        kiosk.Server.Command("confirm Total|Item=3;Price=4.50");
        await kiosk.Shown("Total", "Item", "3", "Price", "4.50");
        kiosk.Touch("OK");
        Assert.Equal("Confirmed()", await kiosk.Called("Confirmed"));
    }

    [AvaloniaFact]
    public async Task Signature_Accepted_IsSavedAsPngBytes()
    {
        using var kiosk = new Kiosk();
        kiosk.Run();
        await kiosk.Called("Login");

        kiosk.Server.Command("signature Sign here");
        await kiosk.Shown("Sign here");
        var surface = kiosk.Window.GetVisualDescendants().OfType<DrawingControl>().Single();
        // MouseDown takes window coordinates, so the point (20,20) inside the surface is
        // translated. The stroke then runs 60 right and 30 down.
        var from = surface.TranslatePoint(new Point(20, 20), kiosk.Window)!.Value;
        kiosk.Window.MouseDown(from, MouseButton.Left);
        kiosk.Window.MouseMove(from + new Point(60, 30));
        kiosk.Window.MouseUp(from + new Point(60, 30), MouseButton.Left);
        kiosk.Touch("ACCEPT");

        // The printed call ends in " -> " followed by the saved file path.
        var file = (await kiosk.Called("SaveSignature")).Split(" -> ")[1];
        var png = File.ReadAllBytes(file);
        File.Delete(file);
        // A PNG file starts with 0x89 followed by "PNG".
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], png[..4]);
    }

    [AvaloniaFact]
    public async Task Prompt_CancelTouched_ReachesTheServerAsReset()
    {
        using var kiosk = new Kiosk();
        kiosk.Run();
        await kiosk.Called("Login");

        kiosk.Server.Command("string Your name|BOB");
        // The text after '|' is shown along with the caption.
        await kiosk.Shown("Your name", "BOB");
        kiosk.Touch("CANCEL");
        Assert.Equal("Reset()", await kiosk.Called("Reset"));
        await kiosk.Shown("Please wait");
    }

    [AvaloniaFact]
    public async Task ServerNotReached_TheIdlePageSaysSo_AndTheControllerLogsInOnceItIsBack()
    {
        using var kiosk = new Kiosk();
        var port = kiosk.Server.Port;
        // Disposing the server frees its port, so the controller's first connection fails.
        kiosk.Server.Dispose();
        kiosk.Run();
        await kiosk.Shown($"The kiosk server 127.0.0.1:{port} cannot be reached.");

        // A new server opens on the same port, and the controller logs in without another Run.
        kiosk.Server = new KioskServer.Server(port);
        await kiosk.Called("Login");
        await kiosk.Shown("Please wait");
    }

    [AvaloniaFact]
    public async Task AdminItems_StayUsableWhileTheServerIsNotReached_AndWhatTheySaveIsUsedAtTheNextTry_AndLoadedByANewController()
    {
        using var kiosk = new Kiosk();
        // Port 0 takes a free port, and disposing the server releases it. The new settings set no
        // Host, and the expected message names localhost.
        using (var gone = new KioskServer.Server(0))
            kiosk.Controller.LocalSettings = new UnattendedSettings { Port = gone.Port };
        kiosk.Run();
        await kiosk.Shown($"The kiosk server localhost:{kiosk.Controller.LocalSettings.Port} cannot be reached.");

        kiosk.Press(Key.Escape); // the menu and its logo come back
        var logo = kiosk.Main.MenuView.FindControl<LogoButtonControl>("LogoButton")!;
        kiosk.Touch(logo.GetVisualDescendants().OfType<Image>().Single(), MouseButton.Right); // its image takes the touch
        kiosk.Touch("ENTER");
        await Task.Delay(3500); // the controller tries again meanwhile
        // The admin view stays on screen even though the controller retries in the meantime.
        Assert.IsType<AdminView>(kiosk.Main.Content);
        // Pages forward until the item appears; Touch throws if "NEXT ▶" is missing.
        while (!kiosk.Texts().Contains("Blocking Message"))
            kiosk.Touch("NEXT ▶");

        kiosk.Touch("Blocking Message");
        kiosk.Type("Message", "WAIT");
        // A new station name, so Called matches only the Login made with the saved settings.
        var station = "L" + Random.Shared.Next(1000, 9999);
        kiosk.Touch("Unattended");
        foreach (var (tag, caption, text) in new[] { ("PORT", "Port", kiosk.Server.Port.ToString()),
                     ("SERVER", "Server", "127.0.0.1"), ("STATION", "Station Name", station) })
        {
            // Each settings button is found by its Tag and opens a keyboard page that has that
            // caption.
            kiosk.Touch(kiosk.Window.GetVisualDescendants().OfType<Button>().Single(b => b.Tag as string == tag));
            kiosk.Type(caption, text);
        }
        kiosk.Touch("OK");

        // Called filters on Station, so it must name the new station before waiting.
        kiosk.Station = station;
        await kiosk.Called("Login");
        await kiosk.Shown("WAIT");
        // A second controller built from the plugin reads the settings that OK saved.
        var loaded = Kiosk.Load(kiosk.Main).LocalSettings;
        Assert.Equal(("127.0.0.1", kiosk.Server.Port, station, "WAIT"),
            (loaded.Host, loaded.Port, loaded.StationName, loaded.BlockingMessage));
    }

    /// <summary>A MainWindow whose MainView has the Unattended controller selected, set for a server of its own.</summary>
    private sealed class Kiosk : IDisposable
    {
        /// <summary>
        /// Passed to RunAsync and cancelled in Dispose to stop the controller's loop.
        /// </summary>
        private readonly CancellationTokenSource _run = new();

        public Kiosk()
        {
            Window.Show();
            // Runs the queued UI jobs so that the window's Content is set before it is read.
            Dispatcher.UIThread.RunJobs();
            Main = (MainView)Window.Content!;
            Controller = Load(Main);
            // The settings are set before the controller is selected, pointing it at this kiosk's
            // server and station.
            Controller.LocalSettings = new UnattendedSettings
            {
                Host = "127.0.0.1", Port = Server.Port, StationName = Station, BlockingMessage = "Please wait"
            };
            Main.PluginManager.SelectedController = Controller;
        }

        /// <summary>
        /// Port 0 lets the server pick a free port, which the settings then read back.
        /// </summary>
        public KioskServer.Server Server { get; set; } = new(0, "Lane1");
        /// <summary>
        /// A random name keeps this test's server lines apart in the shared Printed queue.
        /// </summary>
        public string Station { get; set; } = "K" + Random.Shared.Next(100000, 999999);
        public MainWindow Window { get; } = new();
        public MainView Main { get; }
        public UnattendedController Controller { get; }

        /// <summary>The controller that PluginManager builds from the 005 assembly, as at the program's start.</summary>
        public static UnattendedController Load(MainView main)
        {
            ((PluginManager)main.PluginManager).LoadPlugin(typeof(UnattendedController).Assembly.Location, main);
            // Last picks the most recently added UnattendedController when several are loaded.
            return main.PluginManager.Controllers.OfType<UnattendedController>().Last();
        }

        /// <summary>Runs the selected controller as MainView does.</summary>
        public void Run() => _ = Main.PluginManager.SelectedController.RunAsync(_run.Token);

        /// <summary>The first call of <paramref name="name"/> that the server printed for this station.</summary>
        public Task<string> Called(string name) => Until(() => Printed
            .Select(line => line.StartsWith($"< {Station}: {name}(") ? line[(Station.Length + 4)..] : null)
            .FirstOrDefault(call => call != null));

        /// <summary>
        /// Until needs a reference type, so "" means found and null means not yet. All texts must
        /// be visible at the same time.
        /// </summary>
        public Task Shown(params string[] texts) => Until(() => texts.All(Texts().Contains) ? "" : null);

        public List<string> Texts()
        {
            // Brings layout up to date so that visibility reflects the latest changes.
            Window.UpdateLayout();
            return Window.GetVisualDescendants().OfType<TextBlock>()
                .Where(t => t.IsEffectivelyVisible && t.Text is not null).Select(t => t.Text!).ToList();
        }

        /// <summary>
        /// Uses the first visible TextBlock with exactly this text; First throws if there is none.
        /// </summary>
        public void Touch(string text) => Touch(Window.GetVisualDescendants().OfType<TextBlock>()
            .First(t => t.IsEffectivelyVisible && t.Text == text));

        public void Press(Key key)
        {
            Window.KeyPress(key, RawInputModifiers.None, PhysicalKey.None, null);
            Window.KeyRelease(key, RawInputModifiers.None, PhysicalKey.None, null);
            // Runs the handlers queued by the key events before the test goes on.
            Dispatcher.UIThread.RunJobs();
        }

        public void Touch(Visual target, MouseButton button = MouseButton.Left)
        {
            Window.UpdateLayout();
            // The centre of the target in window coordinates; the ! assumes the target is inside
            // the window.
            var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), Window)!.Value;
            Window.MouseDown(point, button);
            Window.MouseUp(point, button);
            // Runs the handlers queued by the click before the test goes on.
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>On the keyboard page <paramref name="caption"/>: clears the entry, touches the keys of the text, then ENTER.</summary>
        public void Type(string caption, string text)
        {
            // Checks that the keyboard page with this caption is visible.
            Assert.Contains(caption, Texts());
            // Clears the entry first so the typed text replaces any existing value instead of
            // being appended to it.
            Touch(Key(k => k.SpecialKey == KeyboardSpecialKeys.Clear));
            foreach (var c in text)
                Touch(Key(k => k.Caption == c.ToString()));
            Touch(Key(k => k.SpecialKey == KeyboardSpecialKeys.Enter));
        }

        /// <summary>
        /// Keyboard buttons are recognised by a KeyboardKey DataContext.
        /// </summary>
        private Button Key(Func<KeyboardKey, bool> which) => Window.GetVisualDescendants().OfType<Button>()
            .First(b => b.IsEffectivelyVisible && b.DataContext is KeyboardKey key && which(key));

        public void Dispose()
        {
            // Cancels the run loop before closing the window and stopping the server.
            _run.Cancel();
            Window.Close();
            Server.Dispose();
        }
    }

    private static async Task<T> Until<T>(Func<T?> found) where T : class
    {
        // Polls every 10 ms for up to 15 seconds.
        for (var end = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < end; await Task.Delay(10))
            if (found() is { } value)
                return value;
        // Checks once more after the deadline before giving up.
        return found() ?? throw new TimeoutException("not seen in 15 s");
    }

    /// <summary>Console output that also keeps each line, for the server's lines.</summary>
    private sealed class Tee(TextWriter inner) : TextWriter
    {
        public override Encoding Encoding => inner.Encoding;
        /// <summary>
        /// Single characters pass through without being recorded; only text given to
        /// WriteLine(string) goes into Printed.
        /// </summary>
        public override void Write(char value) => inner.Write(value);

        public override void WriteLine(string? value)
        {
            Printed.Enqueue(value ?? "");
            inner.WriteLine(value);
        }
    }
}
