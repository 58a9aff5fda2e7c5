/*
 * Implements an on-screen keyboard view that builds a text Entry from two sources: taps on the
 * embedded Keyboard control and physical key and text input. Each path appends characters up to
 * MaxLength, removes the last one on backspace, or finishes the view through DoComplete, which
 * passes the Entry to OnComplete only on OK and then clears it. Changing KeyboardType swaps the
 * key set shown through UpdatePresetLayout. Property changes keep the header caption and the text
 * display in step with Caption and Entry.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

using IxvaLix.Controls;


namespace Aurora;

public partial class KeyboardView : BaseView
{
    public static readonly StyledProperty<KeyboardType> KeyboardTypeProperty =
    Avalonia.AvaloniaProperty.Register<KeyboardView, KeyboardType>(
        nameof(KeyboardType),
        defaultValue: KeyboardType.Number);

    public KeyboardType KeyboardType
    {
        get => GetValue(KeyboardTypeProperty);
        set => SetValue(KeyboardTypeProperty, value);
    }

    public static readonly StyledProperty<string> CaptionProperty =
    Avalonia.AvaloniaProperty.Register<KeyboardView, string>(
        nameof(Caption),
        defaultValue: string.Empty);

    public string Caption
    {
        get => GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public static readonly StyledProperty<string> EntryProperty =
    Avalonia.AvaloniaProperty.Register<KeyboardView, string>(nameof(Entry), "");

    public string Entry
    {
        get => GetValue(EntryProperty);
        set => SetValue(EntryProperty, value);
    }

    /// <summary>
    /// Upper bound on Entry length, checked before each appended character on both the tap and
    /// physical typing paths.
    /// </summary>
    private int _maxLength = 80;
    private int MaxLength
    {
        get => _maxLength;
        set => _maxLength = value;
    }

    static KeyboardView()
    {
        // The class handler only fires on a change, so the default Number layout is applied
        // separately by the constructor.
        KeyboardTypeProperty.Changed.AddClassHandler<KeyboardView>((kb, e) => kb.UpdatePresetLayout());
    }

    public KeyboardView()
    {
        InitializeComponent();

        PropertyChanged += KeyboardView_PropertyChanged;
        Keyboard.KeyPressed += Keyboard_KeyPressed;
        this.AddHandler(InputElement.KeyDownEvent, OnPhysicalKeyDown, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
        // Tunnel routing lets this view see typed text before the focused child does.
        this.AddHandler(InputElement.TextInputEvent, OnPhysicalTextInput, RoutingStrategies.Tunnel);
        UpdatePresetLayout();
    }

    private void KeyboardView_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == CaptionProperty)
        {
            Header.Caption = Caption;
        }

        if (e.Property == EntryProperty)
        {
            if (TextDisplay is not null)
            {
                // Entry is mirrored into the display on every change, with null shown as an empty
                // string.
                TextDisplay.Text = this.Entry ?? "";
            }
        }
    }

    public override void OnActivated()
    {
        base.OnActivated();
        Dispatcher.UIThread.Post(() =>
        {
            // Falls back to focusing the view itself when Keyboard is null or its Focus call
            // returns false. Posting at Input priority defers this to a later pass of the UI
            // thread.
            if (!Keyboard?.Focus() ?? true)
            {
                this.Focus();
            }
        }, DispatcherPriority.Input);
    }

    private void OnPhysicalKeyDown(object? sender, KeyEventArgs e)
    {
        if (ProcessPhysicalKey(e))
        {
            e.Handled = true;
        }
    }

    private void OnPhysicalTextInput(object? sender, TextInputEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Text))
        {
            return;
        }

        if (ProcessPhysicalText(e.Text!))
        {
            e.Handled = true;
        }
    }

    protected virtual bool ProcessPhysicalKey(Avalonia.Input.KeyEventArgs e)
    {
        // Map common physical keys to keyboard actions.
        // Override in subclasses if you need a different mapping.
        switch (e.Key)
        {
            case Key.Back:
                if (Entry.Length > 0)
                {
                    // Drops the last character, so "123" becomes "12"; an empty Entry is left as
                    // it is and the key still counts as handled.
                    Entry = Entry[..^1];
                }

                return true;

            case Key.Enter:
                DoComplete(PageResult.OK);
                return true;

            case Key.Escape:
                DoComplete(PageResult.Cancel);
                return true;

            default:
                return false;
        }
    }

    protected virtual bool ProcessPhysicalText(string text)
    {
        // In Number mode, non-digits are skipped but later digits are still taken. For example,
        // "ab12" appends "12". Stops at the first character that would pass MaxLength.
        foreach (char c in text)
        {
            // Filter when in Number mode
            if (KeyboardType == KeyboardType.Number && !char.IsDigit(c))
            {
                continue;
            }

            if (Entry.Length >= MaxLength)
            {
                break;
            }

            Entry += c;
        }

        // Always reports the text as handled, even if every character was filtered out.
        return true;
    }

    private void DoComplete(PageResult result)
    {
        if (result == PageResult.OK)
        {
            // Only OK hands the Entry to OnComplete; Cancel passes null.
            OnComplete(result, Entry);
        }
        else
        {
            OnComplete(result, null);
        }
        // Cleared after OnComplete so the value passed out is read first.
        Entry = string.Empty;
    }

    private void Keyboard_KeyPressed(object? sender, CustomKeyboardControl.KeyboardKeyEventArgs e)
    {
        var key = e.Key;

        if (key.SpecialKey == KeyboardSpecialKeys.None)
        {
            // KeyStrokes takes precedence over Caption when it is not null. If both give an empty
            // string, nothing is appended.
            var strokes = key.KeyStrokes ?? key.Caption;
            if (!string.IsNullOrEmpty(strokes))
            {
                foreach (char ch in strokes)
                {
                    if (Entry.Length >= MaxLength)
                    {
                        break;
                    }
                    Entry += ch;
                }
                return;
            }
        }
        else
        {
            switch (key.SpecialKey)
            {
                case KeyboardSpecialKeys.Clear:
                    Entry = string.Empty;
                    return;

                case KeyboardSpecialKeys.Back:
                    if (Entry.Length > 0)
                    {
                        Entry = Entry[..^1];
                    }
                    return;

                case KeyboardSpecialKeys.Enter:
                    DoComplete(PageResult.OK);
                    return;

                case KeyboardSpecialKeys.Cancel:
                    DoComplete(PageResult.Cancel);
                    return;

                case KeyboardSpecialKeys.Layout:
                    // Toggles Upper to Lower. Any other type, including Symbol and Number, goes to
                    // Upper.
                    if (KeyboardType == KeyboardType.Upper)
                    {
                        KeyboardType = KeyboardType.Lower;
                    }
                    else
                    {
                        KeyboardType = KeyboardType.Upper;
                    }
                    return;

                case KeyboardSpecialKeys.Symbol:
                    KeyboardType = KeyboardType.Symbol;
                    return;

                default:
                    // Any other special key appends a question mark.
                    Entry += "?";
                    break;
            }
        }
    }

    private void UpdatePresetLayout()
    {
        if (Keyboard is null)
        {
            return;
        }

        // Rows and Columns are reset on every call, so leaving Number mode (5 columns) restores 12
        // columns for the QWERTY sets.
        Keyboard.Rows = 4;
        Keyboard.Columns = 12;

        switch (KeyboardType)
        {
            case KeyboardType.Upper:
                Keyboard.Keys = KeyboardLayouts.QwertyUpperKeys;
                break;

            case KeyboardType.Lower:
                Keyboard.Keys = KeyboardLayouts.QwertyLowerKeys;
                break;

            case KeyboardType.Symbol:
                Keyboard.Keys = KeyboardLayouts.QwertySymbolKeys;
                break;

            case KeyboardType.Number:
                Keyboard.Columns = 5;
                Keyboard.Keys = KeyboardLayouts.NumberKeys;
                break;

            // An unrecognized type keeps the current keys but still gets the 4 by 12 grid.
            default:
                break;
        }
    }
}
