using System;
using System.Collections.Generic;
using Avalonia.Controls;
using IxvaLix.Controls;
using AuroraPlugin;

namespace Aurora;

/// <summary>
/// Menu panel for selecting options from a gallery or keyboard layout.
/// </summary>
public partial class MenuView : BaseView
{
    public delegate void PasswordRequestedEventHandler(object sender);

    public event PasswordRequestedEventHandler? PasswordRequested;
    public event EventHandler? ScaleSelectionRequested;

    private const string ScaleKeyId = "SelectScale";
    private IScaleDevice? _scaleDevice;
    private Avalonia.Threading.DispatcherTimer? _pollTimer;
    private bool _showWeightViewer = true;

    /// <summary>Gets the menu items to display.</summary>
    public IList<GalleryItem> MenuItems { get; } = new List<GalleryItem>();

    /// <summary>Toggles the weight viewer panel at the top of the menu.</summary>
    public bool ShowWeightViewer
    {
        get => _showWeightViewer;
        set
        {
            if (_showWeightViewer == value) return;
            _showWeightViewer = value;
            ApplyWeightViewerVisibility();
        }
    }

    /// <summary>Gets or sets the active scale device. Null hides the display.</summary>
    public IScaleDevice? ScaleDevice
    {
        get => _scaleDevice;
        set
        {
            if (_scaleDevice == value) return;
            _scaleDevice = value;
            if (value is not null)
                StartScalePolling();
            else
                StopScalePolling();
            PushScaleData();
        }
    }

    /// <summary>Whether to show menu items in a keyboard layout instead of the gallery grid.</summary>
    public bool PreferKeyboard { get; set; } = true;

    public MenuView()
    {
        InitializeComponent();

        MenuGallery.ItemClick += MenuGallery_ItemClick;
        LogoButton.PasswordRequested += LogoButton_PasswordRequested;

        var keyboard = this.FindControl<CustomKeyboardControl>("MenuKeyboard");
        if (keyboard is not null)
            keyboard.KeyPressed += MenuKeyboard_KeyPressed;

        WeightViewer.KeyClicked += WeightViewer_KeyClicked;
        SetupWeightViewerKeys();

        ApplyWeightViewerVisibility();
    }

    private void ApplyWeightViewerVisibility()
    {
        WeightViewer.IsVisible = _showWeightViewer;
    }

    // ── Weight viewer action keys ───────────────────────────────────────

    private void SetupWeightViewerKeys()
    {
        var keys = new List<KeyboardKey>
        {
            new()
            {
                Caption = string.Empty,
                Value = ScaleKeyId,
                Image = LoadBalanceIcon()
            }
        };
        WeightViewer.SetActionKeys(keys);
    }

    private void WeightViewer_KeyClicked(object? sender, CustomKeyboardControl.KeyboardKeyEventArgs e)
    {
        if (e.Key.Value is string key && key == ScaleKeyId)
            ScaleSelectionRequested?.Invoke(this, EventArgs.Empty);
    }

    private static Avalonia.Media.IImage? LoadBalanceIcon()
    {
        try
        {
            var source = Avalonia.Svg.Skia.SvgSource.Load(
                "avares://IxvaLix/Assets/balance.svg");
            return new Avalonia.Svg.Skia.SvgImage { Source = source };
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"Failed to load balance icon: {ex.Message}");
            return null;
        }
    }

    private void LogoButton_PasswordRequested(object sender)
    {
        PasswordRequested?.Invoke(this);
    }

    // ── Scale polling ───────────────────────────────────────────────────

    private void StartScalePolling()
    {
        if (_pollTimer is not null) return;
        _pollTimer = new Avalonia.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };
        _pollTimer.Tick += (_, _) => PushScaleData();
        _pollTimer.Start();
    }

    private void StopScalePolling()
    {
        _pollTimer?.Stop();
        _pollTimer = null;
        WeightViewer.HasScale = false;
    }

    private void PushScaleData()
    {
        if (_scaleDevice is null)
        {
            WeightViewer.HasScale = false;
            return;
        }

        WeightViewer.HasScale = true;
        WeightViewer.WeightUnits = _scaleDevice.Units;
        WeightViewer.GrossWeight = _scaleDevice.Gross;
        WeightViewer.TareWeight = _scaleDevice.Tare;
    }

    private void MenuGallery_ItemClick(object? sender, GalleryItemClickEventArgs e)
    {
        OnComplete(PageResult.Ok, result: e.Item);
    }

    private void MenuKeyboard_KeyPressed(object? sender, CustomKeyboardControl.KeyboardKeyEventArgs e)
    {
        if (e.Key.Value is GalleryItem item)
        {
            OnComplete(PageResult.Ok, result: item);
        }
    }

    /// <summary>
    /// Call this after items are added/assigned to update the visual layout for the selected array.
    /// </summary>
    public void Refresh()
    {
        ApplyWeightViewerVisibility();

        int count = (MenuItems?.Count ?? 0);

        // Use the gallery (paging) unless the keyboard is preferred and the items fit on it.
        // The keyboard layout supports a maximum of 6 items on a single page.
        if (PreferKeyboard && count > 0 && count <= 6)
        {
            ShowKeyboard(count);
            HideGallery();
        }
        else
        {
            ShowGallery(count);
            HideKeyboard();
        }
    }

    private void ShowGallery(int count)
    {
        MenuGallery.IsVisible = true;

        var (rows, cols) = ComputeGalleryGrid(count);
        MenuGallery.Rows = rows;
        MenuGallery.Columns = cols;
        MenuGallery.Items = MenuItems;
        MenuGallery.Refresh();
    }

    private void HideGallery() => MenuGallery.IsVisible = false;

    private void ShowKeyboard(int count)
    {
        var keyboard = this.FindControl<CustomKeyboardControl>("MenuKeyboard");
        if (keyboard is null)
        {
            ShowGallery(count);
            return;
        }

        keyboard.IsVisible = true;

        var (rows, cols, keys) = BuildKeyboardLayout(MenuItems);
        keyboard.Rows = rows;
        keyboard.Columns = cols;
        keyboard.Keys = keys;
    }

    private void HideKeyboard()
    {
        var keyboard = this.FindControl<CustomKeyboardControl>("MenuKeyboard");
        if (keyboard is not null)
            keyboard.IsVisible = false;
    }

    private static (int rows, int cols) ComputeGalleryGrid(int count)
    {
        if (count <= 1) return (1, 1);
        if (count == 2) return (1, 2);
        if (count <= 4) return (2, 2);
        return (2, 3); // 5 or more
    }

    private static (int rows, int cols, IList<KeyboardKey> keys) BuildKeyboardLayout(IList<GalleryItem>? items)
    {
        int n = Math.Min(items?.Count ?? 0, 6);

        // No items - empty 1x1 keyboard
        if (n <= 0) return (1, 1, new List<KeyboardKey>());

        // Single item - just that item in a 1x1 keyboard
        if (n == 1)
            return (1, 1, new List<KeyboardKey>
            {
                Key(0, 0, 0, rowSpan: 1, colSpan: 1)
            });

        // Two items - side by side in one row
        if (n == 2)
            return (1, 2, new List<KeyboardKey>
            {
                Key(0, 0, 0),
                Key(1, 0, 1)
            });

        // Three items: 2 rows x 2 cols
        // Column 0: item 0 spans both rows
        // Column 1: items 1 and 2 stacked
        if (n == 3)
            return (2, 2, new List<KeyboardKey>
            {
                Key(0, 0, 0, rowSpan: 2),
                Key(1, 0, 1),
                Key(2, 1, 1)
            });

        // Four items: 2 rows x 2 cols
        // Row 0: items 0 and 1
        // Row 1: items 2 and 3
        if (n == 4)
            return (2, 2, new List<KeyboardKey>
            {
                Key(0, 0, 0),
                Key(1, 0, 1),
                Key(2, 1, 0),
                Key(3, 1, 1)
            });

        // Five items: 2 rows x 3 cols
        // Column 0: item 0 spans both rows
        // Column 1: items 1 and 2
        // Column 2: items 3 and 4
        if (n == 5)
            return (2, 3, new List<KeyboardKey>
            {
                Key(0, 0, 0, rowSpan: 2),
                Key(1, 0, 1),
                Key(2, 1, 1),
                Key(3, 0, 2),
                Key(4, 1, 2)
            });

        // Six items: 2 rows x 3 cols (full grid, one per cell)
        return (2, 3, new List<KeyboardKey>
        {
            Key(0, 0, 0),
            Key(1, 0, 1),
            Key(2, 0, 2),
            Key(3, 1, 0),
            Key(4, 1, 1),
            Key(5, 1, 2)
        });

        KeyboardKey Key(int index, int row, int col, int rowSpan = 1, int colSpan = 1)
        {
            var item = items![index];
            return new KeyboardKey
            {
                Caption = item.Caption ?? string.Empty,
                Image = item.Image,
                Value = item,
                Row = row,
                Column = col,
                RowSpan = rowSpan,
                ColumnSpan = colSpan,
                IsVisible = true
            };
        }
    }
}
