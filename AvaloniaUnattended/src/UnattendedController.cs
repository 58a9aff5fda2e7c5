/*
 * The Unattended controller: it logs in to the kiosk server as LocalSettings.StationName and shows
 * each step the server sends as a page, answering the service with what was touched or typed. A new
 * event, a station reset or the end of RunAsync ends the page on screen. Between steps the idle page
 * shows the blocking message; while the server cannot be reached, it says so and tries again.
 */
using System.Diagnostics;
using Aurora;
using AuroraPlugin;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using IxvaLix.Controls;
using IxvaLix.Utility;
using RemObjects.SDK;
using RemObjects.SDK.Types;
using Unattended;
using GalleryItem = IxvaLix.Controls.GalleryItem;

namespace AuroraUnattended;

public class UnattendedController : BaseController, IUnattendedController, IKioskEventSink
{
    private const string SettingsFile = "Unattended.config";
    /// <summary>
    /// Set for each connection and cleared when it ends; answers go through ?. or a check, so an
    /// answer with no connection is dropped.
    /// </summary>
    private IKioskService? _service;
    private CancellationTokenSource _page = new();

    public UnattendedController(IHostInterface host) : base(host)
    {
        LocalSettings = AuroraJson.Load<UnattendedSettings>(SettingsFile);
    }

    /// <summary>
    /// MainView saves the selected controller's Id and looks it up again at start, so this value
    /// must stay fixed.
    /// </summary>
    public override Guid Id => Guid.Parse("73D91DC6-98AF-4820-A72E-7182FB08834A");
    public override string Name => "Unattended";
    public override string Description => "SolleNia Unattended Controller";
    public override string Version => "1.0";

    /// <summary>
    /// Read afresh at each connection attempt and at each blocking message, so changed settings
    /// apply at the next attempt.
    /// </summary>
    public UnattendedSettings LocalSettings { get; set; }

    public override void SaveSettings() => AuroraJson.Save(SettingsFile, LocalSettings);

    protected override async Task RunAsyncCore()
    {
        var ct = ControllerCancellationToken;
        string? unreachable = null;
        while (!ct.IsCancellationRequested)
        {
            // One snapshot per attempt, so the error message names the host and port that were
            // actually tried.
            var settings = LocalSettings;
            try
            {
                using var channel = new TcpClientChannel(settings.Host, settings.Port);
                var service = CoKioskService.Create(new Message(), channel);
                new EventReceiver(channel).RegisterEventHandler(this, typeof(IKioskEventSink));
                // Ready before Login: the server may send the first step at once.
                _service = service;
                Step(token => ShowIdle(LocalSettings.BlockingMessage, ct: token), _ => { });
                try
                {
                    service.Login(settings.StationName);
                    // Cleared after a good login so that a later outage shows its message again.
                    unreachable = null;
                    // A false ping ends the inner loop without error, and the outer loop
                    // reconnects at once with no delay; a ping that throws goes to the catch
                    // below.
                    while (service.Ping())
                        await Task.Delay(1000, ct);
                }
                finally
                {
                    _service = null;
                    // The server is logged out of only when the controller stops, not when the
                    // connection was lost.
                    if (ct.IsCancellationRequested)
                        service.LogOut();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Trace.WriteLine("Unattended: " + e.Message);
                // Shown once while it stays so, not over the admin pages at each try.
                var message = $"The kiosk server {settings.Host}:{settings.Port} cannot be reached.";
                // Example: two failed tries at the same host and port show the message once; after
                // the port is changed the text differs and is shown again.
                if (message != unreachable)
                    _ = ShowIdle(unreachable = message, ct: NewPage());
                try { await Task.Delay(3000, ct); } catch (OperationCanceledException) { }
            }
        }
        _page.Cancel();
    }

    /// <summary>
    /// Ends the page on screen and returns the token that bounds the next one.
    /// </summary>
    private CancellationToken NewPage()
    {
        // Linked, so stopping the controller also ends the page. The swap is atomic, so racing
        // callers each cancel a different old source and none is missed.
        var next = CancellationTokenSource.CreateLinkedTokenSource(ControllerCancellationToken);
        Interlocked.Exchange(ref _page, next).Cancel();
        return next.Token;
    }

    /// <summary>
    /// Shows one step's page; unless a later event ended it, answers the service (Reset when the
    /// user cancelled) and shows the blocking message until the next event.
    /// </summary>
    private void Step(Func<CancellationToken, Task<PageCompletedEventArgs>> show, Action<object?> answer)
    {
        // The token is taken before the task starts, so the order of events, not of tasks, decides
        // which page is current.
        var token = NewPage();
        // Run in the background so the event handler returns without waiting for the user.
        _ = Task.Run(async () =>
        {
            try
            {
                var result = await show(token);
                // A cancelled token means a later event, a station reset or a stop replaced this
                // page; no answer is sent then, nor while disconnected.
                if (token.IsCancellationRequested || _service is not { } service)
                    return;
                if (result.Result == PageResult.Canceled)
                    service.Reset();
                else
                    answer(result.Data);
                // The idle page shares this step's token, so the next event's NewPage ends it.
                await ShowIdle(LocalSettings.BlockingMessage, ct: token);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Unattended: " + e.Message);
            }
        });
    }

    /// <summary>
    /// Only a host GalleryItem yields a value: a ListItem or server gallery item inside gives its
    /// Value, anything else its text, and any other data null, which CompleteStep sends as an empty
    /// string.
    /// </summary>
    private static string? ValueOf(object? data) => (data as GalleryItem)?.Value switch
    {
        ListItem item => item.Value,
        Unattended.GalleryItem item => item.Value,
        var value => value?.ToString()
    };

    private static Bitmap? ToBitmap(Binary? image)
    {
        // Null or empty images, and bytes the Bitmap cannot decode, give no picture rather than
        // failing the step.
        if (image is not { Length: > 0 })
            return null;
        try { return new Bitmap(new MemoryStream(image.ToArray())); }
        catch (Exception) { return null; }
    }

    private void CompleteStep(object? data) => _service?.CompleteStep(ValueOf(data) ?? string.Empty);

    /// <summary>
    /// No answer is sent, but as in every Step a Canceled result still sends Reset.
    /// </summary>
    public void OnIdle(string Caption) => Step(token => ShowIdle(Caption, ct: token), _ => { });

    public void OnMenu(Unattended.MenuItem[] Items) => Step(token => Host.ShowMainMenuAsync(
        Items.Select(i => new GalleryItem { Caption = i.Caption, Image = ToBitmap(i.Image), Value = i.Value }).ToList(),
        token), CompleteStep);

    public void OnGallery(string Caption, Unattended.GalleryItem[] Items) => Step(token => Host.ShowDynamicGalleryAsync(
        Caption, nameof(Unattended.GalleryItem.Caption), Items, DynamicGalleryMode.Auto, LocalSettings.DynamicThreshold, token), CompleteStep);

    public void OnList(string Caption, ListItem[] Items) => Step(token => Host.ShowPickListAsync(
        Caption, nameof(ListItem.Caption), Items, token), CompleteStep);

    public void OnStringPrompt(string Caption, string DefaultValue) => Step(token => Host.ShowKeyboardAsync(
        Caption, DefaultValue, KeyboardType.QwertyUpper, token), data => _service?.CompleteStep(data as string ?? string.Empty));

    public void OnNumberPrompt(string Caption, string DefaultValue) => Step(token => Host.ShowKeyboardAsync(
        Caption, DefaultValue, KeyboardType.Numeric, token), data => _service?.CompleteStep(data as string ?? string.Empty));

    public void OnConfirm(string Caption, ListItem[] Items) => Step(token => Host.ShowConfirmationAsync(
        Items.Select(i => new ConfirmationItem(i.Caption, i.Value)).ToList(), Caption, token), _ => _service?.Confirmed());

    public void OnSignature(string Caption) => Step(token => Host.ShowSignatureAsync(Caption, token), data =>
    {
        if (data is not SignatureData signature)
            return;
        // Step calls answers from a thread-pool thread, so the bitmap is saved on the UI thread
        // through Dispatcher.Invoke.
        var png = Dispatcher.UIThread.Invoke(() =>
        {
            using var stream = new MemoryStream();
            ((Bitmap)signature.Image).Save(stream);
            return stream.ToArray();
        });
        _service?.SaveSignature(new Binary(png));
    });

    public void OnMessageDialog(string Caption, string Text, Unattended.MenuItem[] Buttons) => Step(token => Host.ShowMessageBoxAsync(
        Caption, Text, Buttons.Select(b => new ButtonBarButton { Caption = b.Caption, Tag = b.Value }).ToList(), token),
        data => _service?.CompleteStep((data as ButtonBarButton)?.Tag as string ?? string.Empty));

    /// <summary>
    /// Replaces the page on screen with the blocking message without answering.
    /// </summary>
    public void OnStationReset() => Step(token => ShowIdle(LocalSettings.BlockingMessage, ct: token), _ => { });

    public void OnCreditCard(string Caption) => Trace.WriteLine($"Unattended: OnCreditCard({Caption})");
    public void OnGetInput(string Input) => Trace.WriteLine($"Unattended: OnGetInput({Input})");
    public void OnKeys(string Keys) => Trace.WriteLine($"Unattended: OnKeys({Keys})");
    public void OnPrint(Binary Data, string FileName, DateTime Date) => Trace.WriteLine($"Unattended: OnPrint({FileName}, {Data?.Length} bytes, {Date})");
    public void OnSetOutput(string Output, bool State) => Trace.WriteLine($"Unattended: OnSetOutput({Output}, {State})");
    public void OnVersion(string Version) => Trace.WriteLine($"Unattended: OnVersion({Version})");
    public void OnWeightChange(string Weight) => Trace.WriteLine($"Unattended: OnWeightChange({Weight})");
}
