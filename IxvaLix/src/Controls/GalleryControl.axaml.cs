/*
 * Shows a list of gallery items one page at a time, with previous/next paging and click selection.
 * Setting Items, Rows or Columns, or calling Refresh, runs UpdatePaging, which clamps the page
 * index and publishes CurrentPageItems, PageText and the HasPrevious/HasNext flags. The navigation
 * handlers and the SelectedPage setter move _currentPageIndex first and then call UpdatePaging.
 * They raise PageChanged only when the index actually moved. Selection lives on each GalleryItem's
 * IsSelected flag, set by ItemClickCommand and read back by GetSelectedItems across every page.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace IxvaLix.Controls;

public partial class GalleryControl : UserControl
{
    /// <summary>
    /// The full source list; its page slice is exposed through CurrentPageItems. Assigning a new
    /// list re-pages, but adding to or removing from the same list instance does not raise a
    /// change, so Refresh must be called then.
    /// </summary>
    public static readonly StyledProperty<IList<GalleryItem>?> ItemsProperty =
        AvaloniaProperty.Register<GalleryControl, IList<GalleryItem>?>(nameof(Items));

    /// <summary>
    /// Rows times Columns gives the page size, so with the defaults of 1 and 3 each page holds
    /// three items.
    /// </summary>
    public static readonly StyledProperty<int> RowsProperty =
        AvaloniaProperty.Register<GalleryControl, int>(nameof(Rows), 1);

    public static readonly StyledProperty<int> ColumnsProperty =
        AvaloniaProperty.Register<GalleryControl, int>(nameof(Columns), 3);

    public static readonly StyledProperty<double> SpacingProperty =
        AvaloniaProperty.Register<GalleryControl, double>(nameof(Spacing), 8);

    public static readonly StyledProperty<bool> ShowPageNumbersProperty =
        AvaloniaProperty.Register<GalleryControl, bool>(nameof(ShowPageNumbers), true);

    public static readonly StyledProperty<IBrush> GalleryBackgroundProperty =
        AvaloniaProperty.Register<GalleryControl, IBrush>(nameof(GalleryBackground), Brushes.LightGray);

    public static readonly StyledProperty<IBrush> ButtonBorderBrushProperty =
        AvaloniaProperty.Register<GalleryControl, IBrush>(nameof(ButtonBorderBrush), Brushes.Black);

    public static readonly StyledProperty<Thickness> ButtonBorderThicknessProperty =
        AvaloniaProperty.Register<GalleryControl, Thickness>(nameof(ButtonBorderThickness), new Thickness(1));

    public static readonly StyledProperty<CornerRadius> ButtonCornerRadiusProperty =
        AvaloniaProperty.Register<GalleryControl, CornerRadius>(nameof(ButtonCornerRadius), new CornerRadius(10));

    // Item defaults
    public static readonly StyledProperty<IBrush> DefaultItemBackgroundProperty =
        AvaloniaProperty.Register<GalleryControl, IBrush>(nameof(DefaultItemBackground), Brushes.White);

    public static readonly StyledProperty<IBrush> DefaultItemForegroundProperty =
        AvaloniaProperty.Register<GalleryControl, IBrush>(nameof(DefaultItemForeground), Brushes.Black);

    public static readonly StyledProperty<IBrush> SelectedItemBackgroundProperty =
        AvaloniaProperty.Register<GalleryControl, IBrush>(nameof(SelectedItemBackground), Brushes.LightGray);

    public static readonly StyledProperty<IBrush> SelectedItemForegroundProperty =
        AvaloniaProperty.Register<GalleryControl, IBrush>(nameof(SelectedItemForeground), Brushes.Black);

    public static readonly StyledProperty<bool> MultiSelectProperty =
       AvaloniaProperty.Register<GalleryControl, bool>(nameof(MultiSelect), false);

    /// <summary>
    /// An output property with a private setter, rebuilt by UpdatePaging as a new list on each run.
    /// </summary>
    public static readonly StyledProperty<IEnumerable<GalleryItem>?> CurrentPageItemsProperty =
       AvaloniaProperty.Register<GalleryControl, IEnumerable<GalleryItem>?>(nameof(CurrentPageItems));

    /// <summary>
    /// Keeps this default text until UpdatePaging first runs, which happens only when Items, Rows
    /// or Columns is set or Refresh is called.
    /// </summary>
    public static readonly StyledProperty<string> PageTextProperty =
        AvaloniaProperty.Register<GalleryControl, string>(nameof(PageText), "Page 0 of 0");

    public static readonly StyledProperty<bool> HasPreviousPageProperty =
        AvaloniaProperty.Register<GalleryControl, bool>(nameof(HasPreviousPage));

    public static readonly StyledProperty<bool> HasNextPageProperty =
        AvaloniaProperty.Register<GalleryControl, bool>(nameof(HasNextPage));

    public IList<GalleryItem>? Items
    {
        get => GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public int Rows
    {
        get => GetValue(RowsProperty);
        set => SetValue(RowsProperty, value);
    }

    public int Columns
    {
        get => GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    public bool ShowPageNumbers
    {
        get => GetValue(ShowPageNumbersProperty);
        set => SetValue(ShowPageNumbersProperty, value);
    }

    public double Spacing
    {
        get => GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    public IBrush GalleryBackground
    {
        get => GetValue(GalleryBackgroundProperty);
        set => SetValue(GalleryBackgroundProperty, value);
    }

    public IBrush ButtonBorderBrush
    {
        get => GetValue(ButtonBorderBrushProperty);
        set => SetValue(ButtonBorderBrushProperty, value);
    }

    public Thickness ButtonBorderThickness
    {
        get => GetValue(ButtonBorderThicknessProperty);
        set => SetValue(ButtonBorderThicknessProperty, value);
    }

    public CornerRadius ButtonCornerRadius
    {
        get => GetValue(ButtonCornerRadiusProperty);
        set => SetValue(ButtonCornerRadiusProperty, value);
    }

    // Item defaults
    public IBrush DefaultItemBackground
    {
        get => GetValue(DefaultItemBackgroundProperty);
        set => SetValue(DefaultItemBackgroundProperty, value);
    }

    public IBrush DefaultItemForeground
    {
        get => GetValue(DefaultItemForegroundProperty);
        set => SetValue(DefaultItemForegroundProperty, value);
    }

    public IBrush SelectedItemBackground
    {
        get => GetValue(SelectedItemBackgroundProperty);
        set => SetValue(SelectedItemBackgroundProperty, value);
    }

    public IBrush SelectedItemForeground
    {
        get => GetValue(SelectedItemForegroundProperty);
        set => SetValue(SelectedItemForegroundProperty, value);
    }

    public bool MultiSelect
    {
        get => GetValue(MultiSelectProperty);
        set => SetValue(MultiSelectProperty, value);
    }

    public IEnumerable<GalleryItem>? CurrentPageItems
    {
        get => GetValue(CurrentPageItemsProperty);
        private set => SetValue(CurrentPageItemsProperty, value);
    }

    public string PageText
    {
        get => GetValue(PageTextProperty);
        private set => SetValue(PageTextProperty, value);
    }

    public bool HasPreviousPage
    {
        get => GetValue(HasPreviousPageProperty);
        private set => SetValue(HasPreviousPageProperty, value);
    }

    public bool HasNextPage
    {
        get => GetValue(HasNextPageProperty);
        private set => SetValue(HasNextPageProperty, value);
    }

    public event EventHandler<GalleryItemClickEventArgs>? ItemClick;
    public event PageChangedEventHandler? PageChanged;

    /// <summary>
    /// Carries no page data; handlers read SelectedPage to learn where the gallery now is.
    /// </summary>
    protected virtual void OnPageChanged()
    {
        PageChanged?.Invoke(this);
    }

    /// <summary>
    /// Zero-based here, while SelectedPage and PageText show it one-based.
    /// </summary>
    private int _currentPageIndex = 0;
    /// <summary>
    /// Clamped to at least 1, so Rows = 0 or a negative Columns still yields one item per page and
    /// the page count never divides by zero.
    /// </summary>
    private int PageSize => Math.Max(1, Rows * Columns);

    public delegate void PageChangedEventHandler(object sender);

    public ICommand ItemClickCommand { get; }

    static GalleryControl()
    {
        // Class-level handlers, so every instance re-pages when any of these three properties
        // changes.
        ItemsProperty.Changed.AddClassHandler<GalleryControl>((x, _) => x.UpdatePaging());
        RowsProperty.Changed.AddClassHandler<GalleryControl>((x, _) => x.UpdatePaging());
        ColumnsProperty.Changed.AddClassHandler<GalleryControl>((x, _) => x.UpdatePaging());
    }

    public GalleryControl()
    {
        InitializeComponent();
        // Bindings with no explicit source resolve against this control's own properties.
        DataContext = this;
        ItemClickCommand = new DelegateCommand(OnItemClickCommand);
    }

    private void OnItemClickCommand(object? parameter)
    {
        // Ignores clicks whose parameter is not a GalleryItem.
        if (parameter is not GalleryItem item) return;

        var items = Items;
        // In multi-select a click toggles only the clicked item. In single-select every item on
        // all pages is cleared first, so exactly that item ends up selected even if it is already
        // on.
        if (MultiSelect)
        {
            item.IsSelected = !item.IsSelected;
        }
        else
        {
            if (items is not null)
            {
                foreach (var it in items)
                    it.IsSelected = false;
            }
            item.IsSelected = true;
        }

        // Raised after IsSelected is updated, so handlers see the new selection state.
        ItemClick?.Invoke(this, new GalleryItemClickEventArgs(item));
    }

    private void PreviousButton_Click(object? sender, RoutedEventArgs e)
    {
        // Stops at the first page. The index is changed before UpdatePaging, so UpdatePaging sees
        // no move and the event below fires once.
        if (_currentPageIndex <= 0) return;

        var old = _currentPageIndex;
        _currentPageIndex--;
        UpdatePaging();

        if (_currentPageIndex != old) OnPageChanged();
    }

    private void NextButton_Click(object? sender, RoutedEventArgs e)
    {
        var items = Items ?? Array.Empty<GalleryItem>();
        var total = CalculateTotalPages(items.Count);
        // Blocks moving past the last page; with 10 items and 3 per page there are 4 pages, so
        // index 3 stops here because 3 + 1 >= 4.
        if (_currentPageIndex + 1 >= total) return;

        var old = _currentPageIndex;
        _currentPageIndex++;
        UpdatePaging();

        if (_currentPageIndex != old) OnPageChanged();
    }

    private int CalculateTotalPages(int totalItems)
    {
        var size = PageSize;
        if (size <= 0) return 1;
        // Ceiling division, for example 10 items at size 3 give ceil(3.33) = 4 pages. An empty
        // list still counts as one page.
        return totalItems == 0 ? 1 : (int)Math.Ceiling(totalItems / (double)size);
    }

    private void UpdatePaging()
    {
        // Copied to a list so Count and Skip/Take work on a fixed snapshot.
        var allItems = (Items ?? Array.Empty<GalleryItem>()).ToList();
        var pageSize = PageSize;
        var totalItems = allItems.Count;
        var totalPages = CalculateTotalPages(totalItems);

        var old = _currentPageIndex;

        if (totalPages == 0)
        {
            _currentPageIndex = 0;
            HasPreviousPage = false;
            HasNextPage = false;
            PageText = "Page 0 of 0";
            CurrentPageItems = Array.Empty<GalleryItem>();
        }
        else
        {
            // Pulls the index back when the list or page size shrinks; 10 items at index 3
            // becoming 6 items gives 2 pages, so the index becomes 1.
            if (_currentPageIndex >= totalPages) _currentPageIndex = totalPages - 1;
            if (_currentPageIndex < 0) _currentPageIndex = 0;

            HasPreviousPage = _currentPageIndex > 0;
            HasNextPage = _currentPageIndex + 1 < totalPages;
            PageText = $"Page {_currentPageIndex + 1} of {totalPages}";

            // On index 3 with size 3, this skips 9 items and takes the one that remains.
            var start = _currentPageIndex * pageSize;
            CurrentPageItems = allItems.Skip(start).Take(pageSize).ToList();
        }

        // Fires only when clamping above moved the index; moves made by the navigation paths are
        // already applied before this call.
        if (_currentPageIndex != old)
            OnPageChanged();
    }

    /// <summary>
    /// Scans every page, not only the visible one, and is evaluated lazily against Items at
    /// enumeration time.
    /// </summary>
    public IEnumerable<GalleryItem> GetSelectedItems() => (Items ?? Array.Empty<GalleryItem>()).Where(i => i.IsSelected);

    /// <summary>
    /// One-based view of the current page index.
    /// </summary>
    public int SelectedPage
    {
        get
        {
            var items = Items ?? Array.Empty<GalleryItem>();
            var totalPages = CalculateTotalPages(items.Count);
            if (totalPages == 0) return 0;
            return _currentPageIndex + 1;
        }
        set
        {
            var items = Items ?? Array.Empty<GalleryItem>();
            var totalPages = CalculateTotalPages(items.Count);
            if (totalPages == 0) return;

            // Out-of-range values are clamped rather than rejected; with 4 pages, 0 or -5 go to
            // page 1 and 99 goes to page 4.
            var target = Math.Clamp(value - 1, 0, totalPages - 1);
            // Setting the current page again does nothing and raises no event.
            if (target == _currentPageIndex) return;

            var old = _currentPageIndex;
            _currentPageIndex = target;
            UpdatePaging();

            if (_currentPageIndex != old) OnPageChanged();
        }
    }

    /// <summary>
    /// Re-runs paging on demand, mainly after Items was changed in place.
    /// </summary>
    public void Refresh() => UpdatePaging();

    /// <summary>
    /// Minimal ICommand that forwards Execute to the given action.
    /// </summary>
    private sealed class DelegateCommand : ICommand
    {
        private readonly Action<object?> _execute;

        public DelegateCommand(Action<object?> execute) => _execute = execute;

        /// <summary>
        /// Always executable, so the empty CanExecuteChanged accessors below never need to notify
        /// anyone.
        /// </summary>
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => _execute(parameter);
        public event EventHandler? CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
