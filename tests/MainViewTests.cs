/*
 * Drives MainView as the program joins it: a MainWindow on the headless platform, touched and keyed
 * as a user does, with the pages called from the thread pool as a controller calls them. Every test
 * starts with no Aurora.config (TestApp.cs points the documents folder to a temporary HOME).
 */
using System.Data;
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
using Xunit;

namespace Aurora.Tests;

/// <summary>
/// Each test opens a MainWindow on Avalonia's headless platform and closes it at the end; the
/// helpers run RunJobs after each input so that assertions see what the handlers did.
/// </summary>
public sealed class MainViewTests
{
    /// <summary>
    /// Reads the file anew on each access, so it reflects what the program last wrote to disk.
    /// </summary>
    private static AuroraSettings Saved => AuroraJson.Load<AuroraSettings>("Aurora.config");

    /// <summary>
    /// With restart the previous run's Aurora.config is kept, so the new window starts from what
    /// the last one saved; RunJobs lets the window finish its queued start-up work before its
    /// content is taken as the MainView.
    /// </summary>
    private static (MainWindow Window, MainView Main) Start(bool restart = false)
    {
        if (!restart)
            File.Delete(AuroraJson.ResolvePath("Aurora.config"));
        var window = new MainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return (window, (MainView)window.Content!);
    }

    /// <summary>
    /// UpdateLayout runs first so that content swapped in since the last layout has visuals to
    /// find; hidden or text-less blocks are left out.
    /// </summary>
    private static List<string> Texts(Window window)
    {
        window.UpdateLayout();
        return window.GetVisualDescendants().OfType<TextBlock>()
            .Where(t => t.IsEffectivelyVisible && t.Text is not null).Select(t => t.Text!).ToList();
    }

    private static void Touch(Window window, string text)
    {
        window.UpdateLayout();
        // Takes the first visible TextBlock with exactly this text and throws if there is none, so
        // the text must be on screen when this is called.
        Touch(window, window.GetVisualDescendants().OfType<TextBlock>().First(t => t.IsEffectivelyVisible && t.Text == text));
    }

    private static void Touch(Window window, Visual target, MouseButton button = MouseButton.Left)
    {
        window.UpdateLayout();
        // Presses and releases at the centre of the target, converted to window coordinates; the
        // target must be in the window's visual tree for TranslatePoint to give a point.
        var point = target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, button);
        window.MouseUp(point, button);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Press(Window window, Key key)
    {
        window.KeyPress(key, RawInputModifiers.None, PhysicalKey.None, null);
        window.KeyRelease(key, RawInputModifiers.None, PhysicalKey.None, null);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Polls up to 500 times at 10 ms, about five seconds, then asserts once more so that a
    /// condition which turned true on the last wait still passes.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
            await Task.Delay(10);
        Assert.True(condition());
    }

    // The logo's image, where a right click asks for the password.
    private static Border Logo(MainView main)
        => main.MenuView.FindControl<LogoButtonControl>("LogoButton")!.FindControl<Border>("RootBorder")!;

    private static WeightViewerControl WeightViewer(MainView main) => main.MenuView.FindControl<WeightViewerControl>("WeightViewer")!;

    /// <summary>
    /// Right clicks the logo and touches ENTER without typing a digit first.
    /// </summary>
    private static void OpenAdminPanel(Window window, MainView main)
    {
        Touch(window, Logo(main), MouseButton.Right);
        Touch(window, "ENTER");
    }

    [AvaloniaFact]
    public void Start_WithNoSettings_ShowsTheMenuAndLogo_AndF5MaximizesForThisAndTheNextStart()
    {
        var (window, main) = Start();
        Assert.Same(main.MenuView, main.Content);
        Assert.True(Logo(main).IsEffectivelyVisible);

        // F5 both maximizes the window and removes its decorations, and the choice is saved so the
        // restarted window comes up maximized; a second F5 goes back and saves false.
        Press(window, Key.F5);
        Assert.Equal((WindowState.Maximized, SystemDecorations.None), (window.WindowState, window.SystemDecorations));
        window.Close();

        (window, _) = Start(restart: true);
        Assert.Equal(WindowState.Maximized, window.WindowState);
        Press(window, Key.F5);
        Assert.Equal((WindowState.Normal, SystemDecorations.Full), (window.WindowState, window.SystemDecorations));
        Assert.False(Saved.StartMaximized);
        window.Close();
    }

    [AvaloniaFact]
    public void Logo_AsksThePassword_ThenTheAdminPanelShowsItsItemsByGroup_AndClosesToTheMenu()
    {
        var (window, main) = Start();
        // A right click replaces the menu with the password view; CANCEL goes back to the menu
        // without opening the panel.
        Touch(window, Logo(main), MouseButton.Right);
        Assert.IsType<PasswordView>(main.Content);
        Touch(window, "CANCEL");
        Assert.Same(main.MenuView, main.Content);

        Touch(window, Logo(main), MouseButton.Right);
        Touch(window, "1");
        Touch(window, "ENTER");
        Assert.IsType<AdminView>(main.Content);
        Assert.Contains("Application", Texts(window));
        Assert.Contains("Select Controller", Texts(window));
        // Pages forward through the groups until the one holding the Visibility item is shown.
        while (!Texts(window).Contains("Visibility"))
            Touch(window, "NEXT ▶");
        Assert.Contains("Weight Viewer", Texts(window));

        Touch(window, "✕");
        Assert.Same(main.MenuView, main.Content);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Visibility_HidesTheWeightViewerAtOnce_AndAfterARestart()
    {
        var (window, main) = Start();
        OpenAdminPanel(window, main);
        while (!Texts(window).Contains("Visibility"))
            Touch(window, "NEXT ▶");
        // Choosing No hides the weight viewer while the admin panel stays open; the test polls
        // rather than expecting the change within the touch.
        Touch(window, "Visibility");
        Assert.Contains("Do you want the weight viewer to be visible?", Texts(window));
        Touch(window, "No");
        await Until(() => !WeightViewer(main).IsVisible);
        Assert.IsType<AdminView>(main.Content);
        Press(window, Key.F5); // MainWindow saves its size choice into the same settings
        window.Close();

        (window, main) = Start(restart: true);
        // The hidden state was saved, so the new window hides the viewer from the start.
        Assert.False(WeightViewer(main).IsVisible);
        window.Close();
    }

    [AvaloniaFact]
    public async Task SelectController_ListsThePluginControllers_CancelChangesNothing_OkSavesAndRunsTheChosenOne()
    {
        var (window, main) = Start();
        // The controller joins the plugin manager's list directly, and the Select Controller list
        // shows it by its Name.
        var controller = new TestController(main);
        main.PluginManager.Controllers.Add(controller);
        OpenAdminPanel(window, main);

        Touch(window, "Select Controller");
        Touch(window, "Test Controller");
        // Cancelling the choice leaves both the running selection and the saved Guid empty.
        Touch(window, "CANCEL");
        Assert.IsType<AdminView>(main.Content);
        Assert.Null(main.PluginManager.SelectedController);
        Assert.Equal(Guid.Empty, Saved.SelectedController);

        Touch(window, "Select Controller");
        Touch(window, "Test Controller");
        // OK saves the controller's Id and starts it; its loop shows a menu with a single Weigh
        // tile.
        Touch(window, "OK");
        Assert.Equal(controller.Id, Saved.SelectedController);
        await Until(() => Texts(window).Contains("Weigh"));
        Touch(window, "Weigh");
        // Each touch ends one ShowMainMenu and adds one result. The loop then shows the menu
        // again, which is why Weigh is awaited once more before closing.
        await Until(() => controller.Results.Count == 1);
        Assert.Equal("Weigh", Assert.IsType<GalleryItem>(controller.Results[0].Data).Caption);

        await Until(() => Texts(window).Contains("Weigh"));
        // Closing the window ends the menu that is showing, and the controller records that as its
        // second result, Canceled.
        window.Close();
        await Until(() => controller.Results.Count == 2);
        Assert.Equal(PageResult.Canceled, controller.Results[1].Result);
    }

    [AvaloniaFact]
    public async Task Pages_ShowWhatTheyAreGiven_AndReturnWhatIsTouchedOrTyped()
    {
        var (window, main) = Start();

        // Called from the thread pool, as controllers call; the menu is back once the page ends.
        async Task<T> Page<T>(Func<Task<T>> show, string[] shown, Action input)
        {
            var result = Task.Run(show);
            await Until(() => shown.All(Texts(window).Contains));
            input();
            var value = await result.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Same(main.MenuView, main.Content);
            return value;
        }

        // The input does nothing, so the idle page ends without a touch and reports Button1.
        var idle = await Page(() => main.ShowIdleAsync("Welcome", 1), ["Welcome"], () => { });
        Assert.Equal(PageResult.Button1, idle.Result);

        var menu = await Page(() => main.ShowMainMenuAsync([new GalleryItem { Caption = "Weigh" }, new GalleryItem { Caption = "Tare" }]),
            ["Weigh", "Tare"], () => Touch(window, "Tare"));
        Assert.Equal("Tare", Assert.IsType<GalleryItem>(menu.Data).Caption);

        // The keyboard opens with "12" already typed; the touched 3 is appended, giving "123".
        var typed = await Page(() => main.ShowKeyboardAsync("Quantity", "12", KeyboardType.Numeric), ["Quantity", "12"],
            () => { Touch(window, "3"); Touch(window, "ENTER"); });
        Assert.Equal((PageResult.Complete, "123"), (typed.Result, typed.Data));

        Fruit[] fruits = [new("Apple"), new("Pear")];
        // Each row is captioned by its Name property, and the chosen GalleryItem's Value is the
        // Fruit instance itself.
        var picked = await Page(() => main.ShowPickListAsync("Fruit", "Name", fruits), ["Fruit", "Apple", "Pear"],
            () => { Touch(window, "Pear"); Touch(window, "OK"); });
        Assert.Same(fruits[1], Assert.IsType<GalleryItem>(picked.Data).Value);

        var table = new DataTable();
        table.Columns.Add("Colour");
        table.Rows.Add("Red");
        table.Rows.Add("Blue");
        // For a DataTable the caption comes from the Colour column and the Value is the DataRow;
        // the touched tile is also marked selected.
        var tile = await Page(() => main.ShowGalleryAsync("Colours", "Colour", table), ["Colours", "Red", "Blue"],
            () => Touch(window, "Blue"));
        Assert.Same(table.Rows[1], Assert.IsType<GalleryItem>(tile.Data).Value);
        Assert.True(((GalleryItem)tile.Data!).IsSelected);

        // Above the threshold the dynamic gallery is a pick list: the OK button is there.
        var dynamic = await Page(() => main.ShowDynamicGalleryAsync("Fruit", "Name", fruits, DynamicGalleryMode.Auto, 1),
            ["Fruit", "Apple"], () => { Touch(window, "Apple"); Touch(window, "OK"); });
        Assert.Same(fruits[0], Assert.IsType<GalleryItem>(dynamic.Data).Value);

        // Gallery mode shows the tiles whatever the threshold, also when it is chosen once the items are in.
        var tapped = await Page(() => main.ShowDynamicGalleryAsync("Fruit", "Name", fruits, DynamicGalleryMode.Auto, 1), ["Fruit", "Pear"], () =>
        {
            // The mode is set only after the items are on screen, and touching a tile then ends
            // the page without an OK.
            window.GetVisualDescendants().OfType<DynamicGalleryView>().Single().Mode = DynamicGalleryMode.Gallery;
            Touch(window, "Pear");
        });
        Assert.Same(fruits[1], Assert.IsType<GalleryItem>(tapped.Data).Value);

        ButtonBarButton yes = new() { Caption = "Yes" }, no = new() { Caption = "No" };
        // The result is the very ButtonBarButton instance that was touched.
        var button = await Page(() => main.ShowMessageBoxDialogAsync("Tare", "Keep the tare?", [yes, no]),
            ["Tare", "Keep the tare?", "Yes"], () => Touch(window, "No"));
        Assert.Same(no, button);

        // Touching OK completes the page with Confirmed as its data.
        var confirmed = await Page(() => main.ShowConfirmationAsync([new ConfirmationItem("Net", "12 kg")], "Check"),
            ["Check", "Net", "12 kg"], () => Touch(window, "OK"));
        Assert.Equal((PageResult.Complete, ConfirmationResult.Confirmed), (confirmed.Result, confirmed.Data));

        var signature = await Page(() => main.ShowSignatureDialogAsync("Sign here"), ["Sign here"], () =>
        {
            // One drag goes from (20, 20) to (80, 50) on the drawing surface, then ACCEPT is
            // touched; the single stroke must hold more than one point.
            var surface = window.GetVisualDescendants().OfType<DrawingControl>().Single();
            var from = surface.TranslatePoint(new Point(20, 20), window)!.Value;
            window.MouseDown(from, MouseButton.Left);
            window.MouseMove(from + new Point(60, 30));
            window.MouseUp(from + new Point(60, 30), MouseButton.Left);
            Touch(window, "ACCEPT");
        });
        Assert.True(signature.Strokes.Single().Count > 1);

        // ACCEPT without touching a day returns the date the calendar was opened with.
        var date = await Page(() => main.ShowCalendarAsync("Delivery", new DateTime(2030, 5, 17)), ["Delivery"],
            () => Touch(window, "ACCEPT"));
        Assert.Equal(new DateTime(2030, 5, 17), date.Data);

        // The popup's body decides whether a button closes it.
        ButtonBarButton again = new() { Caption = "Again" }, ok = new() { Caption = "OK" };
        // The popup hosts a new TestView with MainView as its Host. Again is refused by the view's
        // OnPopupButtonClicked, so the popup stays; OK closes it and becomes the result.
        var closedBy = await Page(() => main.ShowPopupAsync<TestView>("Options", [again, ok]), ["Options", "Body"], () =>
        {
            Assert.Same(main, window.GetVisualDescendants().OfType<TestView>().Single().Host);
            Touch(window, "Again");
            Assert.IsType<PopupView>(main.Content);
            Touch(window, "OK");
        });
        Assert.Same(ok, closedBy);

        var view = new TestView();
        // The given view gets MainView as Host, and the page ends with whatever the view completes
        // with, here Complete and "done".
        var ended = await Page(() => main.ShowViewAsync(view), ["Body", "Tile", "Key"], () =>
        {
            // Stacked, the gallery and the keyboard take the height their tile and key need.
            Assert.All(window.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible && t.Text is "Tile" or "Key"),
                t => Assert.True(t.Bounds.Height > 0));
            Touch(window, "Done");
        });
        Assert.Equal((main, PageResult.Complete, "done"), (view.Host, ended.Result, ended.Data));
        window.Close();
    }

    [AvaloniaFact]
    public async Task Pages_EndAsCanceled_ByTheirToken_OrByEscape_AndWhatWasBeforeComesBack()
    {
        var (window, main) = Start();
        using var cts = new CancellationTokenSource();
        // Neither task is awaited. Both pages are stacked on the UI thread with the message box
        // above the keyboard, and RunJobs puts them on screen.
        var typed = main.ShowKeyboardAsync("Name", "", KeyboardType.QwertyUpper, cts.Token);
        var yes = new ButtonBarButton { Caption = "Yes" };
        var asked = main.ShowMessageBoxDialogAsync("Leave", "Leave now?", [yes]);
        Dispatcher.UIThread.RunJobs();

        cts.Cancel(); // the keyboard under the message box ends
        Assert.Equal(PageResult.Canceled, (await typed).Result);
        // Cancelling the lower page leaves the message box on top.
        Assert.IsType<MessageBoxView>(main.Content);
        Touch(window, "Yes");
        Assert.Same(yes, await asked);
        Assert.Same(main.MenuView, main.Content);

        var controller = new TestController(main);
        // Set as the selected controller without being run, so the test can see Escape reset it.
        main.PluginManager.SelectedController = controller;
        var signed = main.ShowSignatureDialogAsync("Sign");
        var panel = main.ShowAdminPanelAsync();
        Dispatcher.UIThread.RunJobs();
        var shown = new TextBlock { Text = "Shown" };
        // ShowView puts the content up at once, with no task to wait for.
        main.ShowView(shown);
        Assert.Same(shown, main.Content);

        // Escape ends everything that is open. The signature dialog ends with null and the admin
        // panel with Canceled, the selected controller is reset, and the menu comes back.
        Press(window, Key.Escape);
        Assert.Null(await signed);
        Assert.Equal(PageResult.Canceled, (await panel).Result);
        Assert.True(controller.WasReset);
        Assert.Same(main.MenuView, main.Content);

        var step = new PageCompletedEventArgs(PageResult.Complete, null);
        // MainView passes the step on to the selected controller as the same object.
        main.StepComplete(step);
        Assert.Same(step, controller.Step);
        window.Close();
    }

    private sealed record Fruit(string Name);

    /// <summary>A plugin's view: a body text, a gallery and a keyboard stacked, and a Done button that completes it.</summary>
    private sealed class TestView : BaseView, IHostableView
    {
        public TestView()
        {
            var done = new Button { Content = "Done" };
            done.Click += (_, _) => OnComplete(PageResult.Complete, "done");
            var gallery = new GalleryControl { Items = [new GalleryItem { Caption = "Tile" }] };
            var keyboard = new CustomKeyboardControl { Keys = [new KeyboardKey { Caption = "Key" }] };
            Content = new StackPanel { Children = { new TextBlock { Text = "Body" }, gallery, keyboard, done } };
        }

        public IHostInterface Host { get; set; }

        /// <summary>
        /// Returning CanClose false for Again keeps the popup open; any other caption lets it
        /// close.
        /// </summary>
        public void OnPopupButtonClicked(PopupButtonClickedEventArgs e) => e.CanClose = e.Button.Caption != "Again";
    }

    /// <summary>A plugin's controller: shows its menu until its token is cancelled.</summary>
    private sealed class TestController(IHostInterface host) : BaseController(host)
    {
        /// <summary>
        /// A new Guid is made per instance, so the saved setting can be matched to this test's
        /// controller.
        /// </summary>
        public override Guid Id { get; } = Guid.NewGuid();
        public override string Name => "Test Controller";
        public override string Description => "Shows its menu";
        public override string Version => "1.0";
        public List<PageCompletedEventArgs> Results { get; } = [];
        public bool WasReset { get; private set; }
        public PageCompletedEventArgs? Step { get; private set; }

        protected override async Task RunAsyncCore()
        {
            // The do-while shows the menu at least once and again after every result, until the
            // controller's token is cancelled; results are kept in order.
            do Results.Add(await ShowMainMenu([new GalleryItem { Caption = "Weigh" }]));
            while (!ControllerCancellationToken.IsCancellationRequested);
        }

        public override void Reset() => WasReset = true;

        /// <summary>
        /// Records the step so the test can check that MainView forwarded it.
        /// </summary>
        public override void StepComplete(PageCompletedEventArgs e) => Step = e;
    }
}
