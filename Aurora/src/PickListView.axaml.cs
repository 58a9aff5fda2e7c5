/*
 * A pick-list page where the user narrows a list of GalleryItem rows by typing, on the on-screen
 * keyboard or a physical one, and then completes with the selected row. Loaders fill _allItems.
 * Each change to Entry, from keys, text input or code, goes through the PropertyChanged handler
 * into ApplyFilter, which rebuilds ItemsSource and picks a SelectedItem. Enter and OK complete
 * with the selected GalleryItem, or cancel when nothing is selected. Escape, Cancel and the header
 * close button complete with Cancel, and the optional Add button only raises AddClicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using AuroraPlugin;
using IxvaLix.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Data;

namespace Aurora;

public partial class PickListView : BaseView
{
    /// <summary>
    /// Both loaders set this, but captions are computed once at load time and the change handler
    /// ignores it, so changing it later does not re-caption loaded items.
    /// </summary>
    public static readonly StyledProperty<string> DisplayMemberProperty =
        AvaloniaProperty.Register<PickListView, string>(nameof(DisplayMember));

    public string DisplayMember
    {
        get => GetValue(DisplayMemberProperty);
        set => SetValue(DisplayMemberProperty, value);
    }

    /// <summary>
    /// The typed filter text; its empty default lets the key handlers read Entry.Length right away.
    /// </summary>
    public static readonly StyledProperty<string> EntryProperty =
        AvaloniaProperty.Register<PickListView, string>(nameof(Entry), defaultValue: "");

    public string Entry
    {
        get => GetValue(EntryProperty);
        set => SetValue(EntryProperty, value);
    }
    
    /// <summary>
    /// Caps how much typing can add to Entry: both character paths stop appending once it reaches
    /// this length and drop the rest of a multi-character input.
    /// </summary>
    private int _maxLength = 80;
    private int MaxLength
    {
        get { return _maxLength; }
        set {  _maxLength = value; }
    }
    
    public static readonly StyledProperty<string> CaptionProperty =
        AvaloniaProperty.Register<PickListView, string>(nameof(Caption), defaultValue: "");

    public string Caption
    {
        get => GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public static readonly StyledProperty<IEnumerable> ItemsSourceProperty =
        AvaloniaProperty.Register<PickListView, IEnumerable>(nameof(ItemsSource));

    public IEnumerable ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public static readonly StyledProperty<object> SelectedItemProperty =
        AvaloniaProperty.Register<PickListView, object>(nameof(SelectedItem));

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }
    
    public static readonly StyledProperty<bool> AllowAddProperty =
        AvaloniaProperty.Register<PickListView, bool>(nameof(AllowAdd));

    public bool AllowAdd
    {
        get => GetValue(AllowAddProperty);
        set => SetValue(AllowAddProperty, value);
    }

    private void UpdatePresetLayout()
    {
        Keyboard.Keys = KeyboardLayouts.SideKeyboardKeys;
    }

    /// <summary>
    /// Full unfiltered list; ItemsSource only ever gets a filtered copy, so every filter pass
    /// starts from here.
    /// </summary>
    private List<GalleryItem> _allItems = new();

    public PickListView()
    {
        InitializeComponent();

        // Custom PropertyChanged handling to trigger filtering when Entry changes
        this.PropertyChanged += PickListView_PropertyChanged;

        // Wire the keyboard keys
        Keyboard.KeyPressed += Keyboard_KeyPressed;

        // Apply custom keyboard preset override for this view
        UpdatePresetLayout();
        // Tunnel lets the page see keys before focused children such as the list box; once the
        // tunnel pass marks a key handled, the bubble pass skips it, so Back does not delete
        // twice.
        this.AddHandler(KeyDownEvent, OnPhysicalKeyDown, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
        this.AddHandler(TextInputEvent, OnPhysicalTextInput, RoutingStrategies.Tunnel);

        // Runs once here because the change handler only fires when AllowAdd actually changes from
        // its default.
        UpdateButtonLayout();

        // Wire window close clicked
        HeaderBar.CloseClicked += HeaderBar_CloseClicked;
    }

    private void HeaderBar_CloseClicked(object sender)
    {
        OnComplete(PageResult.Cancel);
    }

    private void PickListView_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == AllowAddProperty)
        {
            UpdateButtonLayout();
        }

        if (e.Property == CaptionProperty)
        {
            HeaderBar.Caption = Caption;
        }

        if (e.Property == EntryProperty)
        {
            // Named controls may not exist yet if Entry is set before InitializeComponent has
            // built them.
            if (TextDisplay != null) 
                TextDisplay.Text = Entry ?? "";
            ApplyFilter();
        }
    }

    private void UpdateButtonLayout()
    {
        // AddButton is left out of this check because null buttons are filtered out below.
        if (ButtonBar == null || OkButton == null || CancelButton == null)
            return;

        // Each visible button gets an equal star column. With AllowAdd true there are 3 columns:
        // OK 0, Add 1, Cancel 2. With false there are 2, and Cancel moves to column 1.
        var activeButtons = new[] { OkButton, AllowAdd ? AddButton : null, CancelButton }
            .Where(b => b != null && b.IsVisible)
            .ToList();

        ButtonBar.ColumnDefinitions.Clear();
        
        if (activeButtons.Count == 0) 
            return;
            
        for (int i = 0; i < activeButtons.Count; i++)
        {
            ButtonBar.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
        }
        
        int col = 0;
        foreach (var btn in activeButtons)
        {
            Grid.SetColumn(btn, col++);
        }
    }

    /// <summary>
    /// Completes with the list item, not the typed text, and cancels when the filter left nothing
    /// selected.
    /// </summary>
    private void CompleteWithSelection()
    {
        if (SelectedItem is GalleryItem item)
        {
            OnComplete(PageResult.OK, item);
        }
        else
        {
            OnComplete(PageResult.Cancel);
        }
    }

    private void OkButton_Click(object? sender, RoutedEventArgs e)
    {
        CompleteWithSelection();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        OnComplete(PageResult.Cancel);
    }

    public event EventHandler? AddClicked;

    /// <summary>
    /// Only raises AddClicked; the page stays open and the list is not reloaded here.
    /// </summary>
    private void AddButton_Click(object? sender, RoutedEventArgs e)
    {
        AddClicked?.Invoke(this, EventArgs.Empty);
    }

    private void OnPhysicalKeyDown(object? sender, KeyEventArgs e)
    {
        if (ProcessPhysicalKey(e))
            e.Handled = true;
    }

    private void OnPhysicalTextInput(object? sender, TextInputEventArgs e)
    {
        // Empty text input is left unhandled.
        if (string.IsNullOrEmpty(e.Text))
            return;
        if (ProcessPhysicalText(e.Text))
            e.Handled = true;
    }

    /// <summary>
    /// Escape goes through DoComplete, which clears Entry, while Enter does not. Other keys return
    /// false and stay unhandled for the focused control.
    /// </summary>
    protected virtual bool ProcessPhysicalKey(KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Back:
                if (Entry.Length > 0)
                    Entry = Entry[..^1];
                return true;
            case Key.Enter:
                CompleteWithSelection();
                return true;
            case Key.Escape:
                DoComplete(PageResult.Cancel);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Always reports handled, even when MaxLength truncates the input. Each character sets Entry
    /// separately, so typing "ab" in one event filters for "a" and then for "ab".
    /// </summary>
    protected virtual bool ProcessPhysicalText(string text)
    {
        foreach (var ch in text)
        {
            if (Entry.Length >= MaxLength) break;
            Entry += ch;
        }
        return true;
    }

    private void Keyboard_KeyPressed(object? sender, CustomKeyboardControl.KeyboardKeyEventArgs e)
    {
        var key = e.Key;

        switch (key.SpecialKey)
        {
            case KeyboardSpecialKeys.None:
            {
                // KeyStrokes wins over the key's caption when both exist.
                string strokes = key.KeyStrokes ?? key.Caption;
                if (!string.IsNullOrEmpty(strokes))
                {
                    foreach (var ch in strokes)
                    {
                        if (Entry.Length >= MaxLength) break;
                        Entry += ch;
                    }
                }
                break;
            }
            case KeyboardSpecialKeys.CLEAR:
                Entry = string.Empty;
                break;
            case KeyboardSpecialKeys.Back:
                if (Entry.Length > 0)
                    Entry = Entry[..^1];
                break;
            case KeyboardSpecialKeys.Enter:
                CompleteWithSelection();
                break;
            case KeyboardSpecialKeys.ESCAPE:
                DoComplete(PageResult.Cancel);
                break;
            default:
                Entry += "?";
                break;
        }
    }

    /// <summary>
    /// With OK this returns the typed Entry rather than a list item. Clearing Entry afterwards
    /// refilters to the full list.
    /// </summary>
    private void DoComplete(PageResult result)
    {
        if (result == PageResult.OK)
        {
            OnComplete(result, Entry);
        }
        else
        {
            OnComplete(result);
        }
        Entry = string.Empty;
    }
    
    public override void OnActivated()
    {
        base.OnActivated();

        // Deferred to the UI dispatcher at Input priority so the reset and focus happen after the
        // current activation work. Entry is cleared first because that refilter selects the first
        // item, and the following line then clears the selection; the reverse order would leave
        // the first item selected.
        Dispatcher.UIThread.Post(() =>
        {
            Entry = string.Empty;
            SelectedItem = null;

            // Tries the list, then the keyboard, then the page itself, stopping at the first
            // control that accepts focus.
            if (ItemListBox?.Focus() ?? false) return;
            if (Keyboard?.Focus() ?? false) return;
            Focus();
        }, DispatcherPriority.Input);
    }

    public void LoadFromDataTable(string caption, string displayMember, DataTable table)
    {
        Caption = caption;
        DisplayMember = displayMember;

        var list = new List<GalleryItem>();

        // Throws before any rows are read, though Caption and DisplayMember have already been
        // changed.
        if (!string.IsNullOrEmpty(displayMember) && !table.Columns.Contains(displayMember))
            throw new ArgumentException($"Column '{displayMember}' does not exist in the DataTable.", nameof(displayMember));

        foreach (DataRow row in table.Rows)
        {
            string rowText;
            if (!string.IsNullOrEmpty(displayMember))
            {
                // A DBNull cell becomes an empty caption, which a non-blank filter never matches.
                rowText = Convert.ToString(row[displayMember]) ?? string.Empty;
            }
            else
            {
                rowText = row.ToString() ?? string.Empty;
            }

            // Value keeps the DataRow so the caller gets the row back through the completed
            // GalleryItem.
            list.Add(new GalleryItem
            {
                Caption = rowText,
                Value = row
            });
        }

        _allItems = list;
        ApplyFilter();
    }

    public void LoadFromList<T>(string caption, string displayMember, IEnumerable<T> items)
    {
        Caption = caption;
        DisplayMember = displayMember;

        var list = new List<GalleryItem>();
        PropertyInfo? prop = null;

        if (!string.IsNullOrEmpty(displayMember))
        {
            // The property lookup is public, instance-only and case-insensitive, so "name" finds
            // Name.
            prop = typeof(T).GetProperty(displayMember, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (prop == null)
                throw new ArgumentException($"Property '{displayMember}' does not exist on type '{typeof(T).Name}'.", nameof(displayMember));
        }

        foreach (var item in items)
        {
            string rowText;
            if (prop != null)
            {
                rowText = Convert.ToString(prop.GetValue(item)) ?? string.Empty;
            }
            else
            {
                // Without a display member, a null item gets an empty caption.
                rowText = item?.ToString() ?? string.Empty;
            }

            list.Add(new GalleryItem
            {
                Caption = rowText,
                Value = item
            });
        }

        _allItems = list;
        ApplyFilter();
    }

    public void LoadFromList(string caption, string displayMember, List<object> items)
    {
        // T is object here, so the property is looked up on object itself, which has no public
        // instance properties. Any non-empty displayMember therefore throws, and an empty one
        // captions items by ToString.
        LoadFromList<object>(caption, displayMember, items);
    }

    private void ApplyFilter()
    {
        if (_allItems == null)
            return;

        var filter = Entry;
        var previousSelected = SelectedItem as GalleryItem;

        var filtered = _allItems.AsEnumerable();
        // A blank or whitespace filter shows everything. Otherwise it is a case-insensitive
        // substring match: "ap" over Apple, Grape, Kiwi keeps Apple and Grape.
        if (!string.IsNullOrWhiteSpace(filter))
        {
            filtered = _allItems.Where(i => !string.IsNullOrEmpty(i.Caption) &&
                                           i.Caption.Contains(filter, StringComparison.OrdinalIgnoreCase));
        }

        var resultList = filtered.ToList();
        // A new list is assigned each pass rather than mutating the old one.
        ItemsSource = resultList;

        if (resultList.Count == 0)
        {
            SelectedItem = null;
        }
        else
        {
            // Preserve selection if it's still visible and matches, otherwise select the first item
            if (previousSelected != null)
            {
                // Compared by Value rather than by GalleryItem reference, so a selection survives
                // a reload that creates new GalleryItem instances. If Grape was selected, "gr"
                // keeps Grape, while "app" falls back to Apple.
                var match = resultList.FirstOrDefault(i => 
                    Equals(i.Value, previousSelected.Value));
                    
                SelectedItem = match ?? resultList.FirstOrDefault();
            }
            else
            {
                SelectedItem = resultList.FirstOrDefault();
            }
        }
    }
}
