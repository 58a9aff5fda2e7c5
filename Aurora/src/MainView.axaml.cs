/*
 * The host of the pages (IHostInterface). At start it loads the settings that MainWindow shares,
 * the admin items, plugins and devices, feeds the menu's weight viewer from the chosen scale and
 * runs the selected controller; with no controller the menu page stays on screen. Every page goes
 * through ShowPageAsync: it is put on screen over what is there, and when it ends, by its own
 * event, its token or ResetAsync, what was on screen before comes back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Aurora.Admin;
using AuroraPlugin;
using IxvaLix.Controls;
using IxvaLix.Utility;

namespace Aurora;

public partial class MainView : UserControl, IHostInterface
{
    /// <summary>
    /// Read once in the constructor and written back each time the scale or the controller choice
    /// changes, so both survive a restart.
    /// </summary>
    private const string SettingsFile = "Aurora.config";

    private readonly PluginManager _pluginManager = new();
    /// <summary>
    /// Pages in the order they were shown, each with the Content it covered. The last entry is the
    /// topmost page, and each entry's Previous is what comes back when that page ends.
    /// </summary>
    private readonly List<(Control View, object? Previous)> _pages = [];
    /// <summary>
    /// Every page registers with the token that is current when it is shown; ResetAsync cancels it
    /// and puts a new source in its place, so only pages shown before the reset end.
    /// </summary>
    private CancellationTokenSource _reset = new();
    /// <summary>
    /// Token of the controller run now in progress; cancelled when another run starts or the view
    /// is unloaded.
    /// </summary>
    private CancellationTokenSource? _controllerCts;

    public AuroraSettings AppSettings { get; }

    public MenuView MenuView { get; } = new();

    public IPluginManager PluginManager => _pluginManager;

    public MainView()
    {
        InitializeComponent();

        AppSettings = AuroraJson.Load<AuroraSettings>(SettingsFile);

        _pluginManager.AddAdminItem(typeof(ControllerSelector));
        _pluginManager.AddAdminItem(typeof(WeightDisplayEnableItem));
        _pluginManager.LoadPlugins(AppContext.BaseDirectory, this);
        _pluginManager.LoadDeviceDefinitions();
        _pluginManager.LoadAllDevices(this);

        MenuView.ShowWeightViewer = AppSettings.ShowWeightViewer;
        // The as cast leaves ScaleDevice null when the lookup gives null or a device that is not a
        // scale.
        MenuView.ScaleDevice = _pluginManager.GetDeviceById(AppSettings.SelectedScale) as IScaleDevice;
        MenuView.PasswordRequested += MenuView_PasswordRequested;
        MenuView.ScaleSelectionRequested += MenuView_ScaleSelectionRequested;
        Content = MenuView;

        // The saved id becomes the selected controller before Start, which runs whatever is
        // selected once all devices have started.
        _pluginManager.SelectedController = _pluginManager.GetControllerById(AppSettings.SelectedController);
        Start();
    }

    private async void Start()
    {
        await _pluginManager.StartAllDevicesAsync();
        RunSelectedController();
    }

    /// <summary>
    /// Cancels the running controller and initializes and runs the selected one, if any.
    /// </summary>
    private async void RunSelectedController()
    {
        // The old run is cancelled even when nothing is selected now, so clearing the selection
        // stops it.
        _controllerCts?.Cancel();
        if (_pluginManager.SelectedController is not { } controller)
            return;

        // The token is kept in a local, so a later call that replaces _controllerCts cannot change
        // the token this run passes on.
        var cts = _controllerCts = new CancellationTokenSource();
        try
        {
            await controller.InitializeAsync(cts.Token);
            await controller.RunAsync(cts.Token);
        }
        catch (Exception ex)
        {
            // Any failure, cancellation included, is only traced; letting it escape an async void
            // method would raise it on the UI thread's context.
            Trace.WriteLine(ex.ToString());
        }
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        // Stops the controller when the view leaves the tree; pages on screen are not ended here.
        _controllerCts?.Cancel();
    }

    /// <summary>
    /// Shows the page that <paramref name="create"/> makes, on the UI thread, over what is on
    /// screen; <paramref name="prepare"/> fills it and may hook its end. A BaseView also ends by
    /// Complete, and any page ends as Canceled by the token or ResetAsync. What was on screen
    /// before it then comes back.
    /// </summary>
    private Task<PageCompletedEventArgs> ShowPageAsync<TView>(Func<TView> create, CancellationToken cancellationToken,
        Action<TView, Action<PageCompletedEventArgs>>? prepare = null) where TView : Control
        => Dispatcher.UIThread.InvokeAsync(async () =>
        {
            TView view = create();
            // Continuations run later rather than inside TrySetResult, so code awaiting the result
            // cannot show another page before End has restored the screen and updated _pages.
            var done = new TaskCompletionSource<PageCompletedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);

            void End(object? sender, PageCompletedEventArgs e)
            {
                // Only the first end counts; a button, the token and a reset may all call End for
                // the same page, and later calls return here.
                if (!done.TrySetResult(e))
                    return;
                if (view is BaseView ended)
                    ended.Complete -= End;

                // A page ending under another one hands what was before it to the one above.
                int i = _pages.FindIndex(p => p.View == view);
                // Example: with the menu on screen, showing A then B gives [(A, menu), (B, A)]. If
                // B ends, it is last and A comes back. If A ends first, B inherits the menu,
                // leaving [(B, menu)], so B's end later shows the menu, not the gone A.
                if (i == _pages.Count - 1)
                    Content = _pages[i].Previous;
                else
                    _pages[i + 1] = (_pages[i + 1].View, _pages[i].Previous);
                _pages.RemoveAt(i);
            }

            // The end callback given to prepare always names this view as sender; pages with their
            // own buttons or close events end through it.
            prepare?.Invoke(view, e => End(view, e));
            if (view is BaseView page)
                page.Complete += End;

            _pages.Add((view, Content));
            Content = view;
            (view as BaseView)?.OnActivated();

            var canceled = new PageCompletedEventArgs(PageResult.Canceled, null);
            // The true argument runs the callback through the synchronization context captured
            // here, the UI thread's, so End edits Content and _pages on that thread; a token
            // already cancelled ends the page at once.
            using var byToken = cancellationToken.Register(() => End(view, canceled), true);
            using var byReset = _reset.Token.Register(() => End(view, canceled), true);
            // The registrations are disposed once the result is in, so cancelling the same token
            // later does not reach this page.
            return await done.Task;
        });

    /// <summary>
    /// New buttons each call; the scale handler tells OK from CANCEL only by the Caption text, so
    /// the two must match.
    /// </summary>
    private static ButtonBarButton[] OkCancel() => [new() { Caption = "OK" }, new() { Caption = "CANCEL" }];

    private async void MenuView_PasswordRequested(object sender)
    {
        // The admin panel opens only when the password page ends as Complete; a cancelled page
        // does nothing.
        var result = await ShowPageAsync(() => new PasswordView(), CancellationToken.None);
        if (result.Result == PageResult.Complete)
            await ShowAdminPanelAsync();
    }

    private async void MenuView_ScaleSelectionRequested(object? sender, EventArgs e)
    {
        var view = new ScaleSelectionView { SelectedScaleInstanceId = AppSettings.SelectedScale };
        var button = await ShowPopupAsync(view, "Select Scale", OkCancel());
        // A cancelled popup gives a null button, so this returns then, as it does for CANCEL, for
        // no selection or for a device that is not a scale.
        if (button?.Caption != "OK" || view.SelectedItem?.Device is not IScaleDevice scale)
            return;

        AppSettings.SelectedScale = scale.InstanceId;
        AuroraJson.Save(SettingsFile, AppSettings);
        MenuView.ScaleDevice = scale;
        if (!scale.IsStarted)
            await _pluginManager.StartDeviceAsync(scale);
    }

    public async Task SelectControllerAsync()
    {
        // The popup returns no choice here; the selection is compared by reference before and
        // after it, so whichever button closed it, only a changed selection is saved and run.
        var before = _pluginManager.SelectedController;
        await ShowPopupAsync<ControllerView>("Select Controller", OkCancel());
        if (_pluginManager.SelectedController == before)
            return;

        AppSettings.SelectedController = _pluginManager.SelectedController.Id;
        AuroraJson.Save(SettingsFile, AppSettings);
        RunSelectedController();
    }

    public Task ResetAsync() => Dispatcher.UIThread.InvokeAsync(async () =>
    {
        // Cancelling ends, as Canceled, every page shown since the last reset; the new source is
        // made at once so pages shown afterwards bind to it.
        _reset.Cancel();
        _reset = new CancellationTokenSource();
        // The menu is shown before the controller's own reset, which runs only when a controller
        // is selected.
        Content = MenuView;
        if (_pluginManager.SelectedController is { } controller)
            await controller.ResetAsync();
    });

    public void StepComplete(PageCompletedEventArgs e) => _pluginManager.SelectedController?.StepComplete(e);

    /// <summary>
    /// Bypasses _pages, so a page that ends afterwards still puts its own Previous back over this
    /// view.
    /// </summary>
    public void ShowView(Control view) => Dispatcher.UIThread.Invoke(() => Content = view);

    public Task<PageCompletedEventArgs> ShowViewAsync<TView>(CancellationToken cancellationToken = default)
        where TView : class, IHostableView, new()
        => Dispatcher.UIThread.InvokeAsync(() => ShowViewAsync(new TView(), cancellationToken));

    public Task<PageCompletedEventArgs> ShowViewAsync(IHostableView view, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => (Control)view, cancellationToken, (_, _) => view.Host = this);

    public Task<ButtonBarButton> ShowPopupAsync<TView>(string caption, IEnumerable<ButtonBarButton> buttons,
        CancellationToken cancellationToken = default) where TView : class, IHostableView, new()
        => Dispatcher.UIThread.InvokeAsync(() => ShowPopupAsync(new TView(), caption, buttons, cancellationToken));

    public async Task<ButtonBarButton> ShowPopupAsync(IHostableView view, string caption, IEnumerable<ButtonBarButton> buttons,
        CancellationToken cancellationToken = default)
    {
        // Only the PopupView enters _pages; the hosted view sits inside it and gets its own Host.
        var result = await ShowPageAsync(() => new PopupView { Caption = caption }, cancellationToken, (popup, end) =>
        {
            view.Host = this;
            popup.ShowPopup((Control)view, buttons);
            popup.ButtonClicked += (_, button) =>
            {
                var e = new PopupButtonClickedEventArgs(button);
                view.OnPopupButtonClicked(e);
                // The hosted view may veto the close through CanClose; the popup then stays and no
                // result is given.
                if (e.CanClose)
                    end(new(PageResult.Complete, button));
            };
        });
        // A cancelled popup has null Data, so the caller gets null rather than a button.
        return result.Data as ButtonBarButton;
    }

    public Task<PageCompletedEventArgs> ShowAdminPanelAsync(CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new AdminView { Host = this }, cancellationToken, (view, end) =>
        {
            // Refreshed with User mode and the current controller's Id, or Guid.Empty when none is
            // selected.
            view.Refresh(AdminModes.User, _pluginManager.SelectedController?.Id ?? Guid.Empty);
            view.CloseRequested += (_, _) => end(new(PageResult.Complete, null));
        });

    public Task<PageCompletedEventArgs> ShowIdleAsync(string caption, int timeoutSeconds = 0, CancellationToken cancellationToken = default)
        => ShowIdleAsync(caption, null, timeoutSeconds, cancellationToken);

    public Task<PageCompletedEventArgs> ShowIdleAsync(string caption, IImage image, int timeoutSeconds = 0, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new IdleView { Caption = caption, IdleImage = image }, cancellationToken,
            (view, _) => view.SetTimeout(timeoutSeconds));

    public Task<PageCompletedEventArgs> ShowMainMenuAsync(IList<GalleryItem> items, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => MenuView, cancellationToken, (view, _) =>
        {
            view.MenuItems.Clear();
            foreach (var item in items)
                view.MenuItems.Add(item);
            view.Refresh();
        });

    public Task<PageCompletedEventArgs> ShowKeyboardAsync(string caption, string value, KeyboardType mode, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new KeyboardView { Caption = caption, Entry = value, KeyboardType = mode }, cancellationToken);

    public Task<PageCompletedEventArgs> ShowPickListAsync<T>(string caption, string displayMember, IEnumerable<T> items, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new PickListView(), cancellationToken, (view, _) => view.LoadFromList(caption, displayMember, items));

    public Task<PageCompletedEventArgs> ShowPickListAsync(string caption, string displayMember, DataTable table, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new PickListView(), cancellationToken, (view, _) => view.LoadFromDataTable(caption, displayMember, table));

    public Task<PageCompletedEventArgs> ShowGalleryAsync<T>(string caption, string displayMember, IEnumerable<T> items, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new GalleryView(), cancellationToken, (view, _) => view.LoadFromList(caption, displayMember, items));

    public Task<PageCompletedEventArgs> ShowGalleryAsync(string caption, string displayMember, DataTable table, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new GalleryView(), cancellationToken, (view, _) => view.LoadFromDataTable(caption, displayMember, table));

    public Task<PageCompletedEventArgs> ShowGalleryAsync(string caption, IEnumerable<GalleryItem> items, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new GalleryView(), cancellationToken, (view, _) => view.LoadFromGalleryItems(caption, items));

    public Task<PageCompletedEventArgs> ShowDynamicGalleryAsync(string caption, string displayMember, DataTable table, DynamicGalleryMode mode, int threshold, CancellationToken ct = default)
        => ShowPageAsync(() => new DynamicGalleryView { Mode = mode, Threshold = threshold }, ct,
            (view, _) => view.LoadFromDataTable(caption, displayMember, table));

    public Task<PageCompletedEventArgs> ShowDynamicGalleryAsync<T>(string caption, string displayMember, IEnumerable<T> items, DynamicGalleryMode mode, int threshold, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new DynamicGalleryView { Mode = mode, Threshold = threshold }, cancellationToken,
            (view, _) => view.LoadFromList(caption, displayMember, items));

    public Task<PageCompletedEventArgs> ShowMessageBoxAsync(string caption, string message, IEnumerable<ButtonBarButton> buttons, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new MessageBoxView(), cancellationToken, (view, end) =>
        {
            view.ShowMessage(caption, message, buttons);
            // The clicked button becomes Data; ShowMessageBoxDialogAsync below returns it, or null
            // when the page was cancelled.
            view.ButtonClicked += (_, button) => end(new(PageResult.Complete, button));
        });

    public async Task<ButtonBarButton> ShowMessageBoxDialogAsync(string caption, string message, IEnumerable<ButtonBarButton> buttons, CancellationToken cancellationToken = default)
        => (await ShowMessageBoxAsync(caption, message, buttons, cancellationToken)).Data as ButtonBarButton;

    public Task<PageCompletedEventArgs> ShowConfirmationAsync(IEnumerable<ConfirmationItem> items, string caption, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new ConfirmationView { Items = items, Caption = caption }, cancellationToken,
            (view, end) => view.CloseRequested += (_, e) => end(e));

    public Task<PageCompletedEventArgs> ShowSignatureAsync(string caption, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new SignatureView(), cancellationToken, (view, end) =>
        {
            view.ShowSignature(caption);
            // Signature data is read when Accept is clicked; ShowSignatureDialogAsync gives null
            // when the page was cancelled.
            view.AcceptClicked += (_, _) => end(new(PageResult.Complete, view.GetSignatureData()));
            view.CancelClicked += (_, _) => end(new(PageResult.Canceled, null));
        });

    public async Task<SignatureData> ShowSignatureDialogAsync(string caption, CancellationToken cancellationToken = default)
        => (await ShowSignatureAsync(caption, cancellationToken)).Data as SignatureData;

    public Task<PageCompletedEventArgs> ShowCalendarAsync(string caption, DateTime? initialDate = null, CancellationToken cancellationToken = default)
        => ShowPageAsync(() => new CalendarView { Caption = caption, SelectedDate = initialDate }, cancellationToken);
}
