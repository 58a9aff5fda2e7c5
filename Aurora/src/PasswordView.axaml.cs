/*
 * Collects up to eight digits into one private buffer, from either the on-screen keypad or the
 * physical keyboard, and shows them masked as asterisks. Both input paths edit the same _password
 * field and call UpdateDisplay after each change. ENTER/Enter and CANCEL/Escape both go through
 * DoComplete, which hands the digits to OnComplete only on Accept and then empties the buffer. The
 * constructor builds the keypad, subscribes to KeyPressed and paints the empty mask only after
 * InitializeComponent has run.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using IxvaLix.Controls;
using System.Collections.Generic;

namespace Aurora;

/// <summary>
/// A simple numeric keypad for entering a password/PIN.
/// Returns the entered string via OnComplete(PageResult.Accept, password).
/// </summary>
public partial class PasswordView : BaseView
{
    /// <summary>
    /// Caps the buffer: digit input stops appending once the length reaches 8, so typing "90" onto
    /// "1234567" keeps only the '9'.
    /// </summary>
    private const int MaxLength = 8;

    /// <summary>
    /// Holds the entered digits unmasked; only its length is ever displayed.
    /// </summary>
    private string _password = string.Empty;

    public PasswordView()
    {
        InitializeComponent();

        // Physical keyboard support
        AddHandler(KeyDownEvent, OnPhysicalKeyDown, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
        // Typed digits arrive through text input, while KeyDown handles only Backspace, Escape and
        // Enter.
        AddHandler(TextInputEvent, OnPhysicalTextInput, RoutingStrategies.Tunnel);

        // Ensure focus when the view is loaded so key events reach this control
        Loaded += (_, __) => Keyboard.Focus(NavigationMethod.Unspecified);

        BuildKeyboard();
        Keyboard.KeyPressed += Keyboard_KeyPressed;
        UpdateDisplay();
    }

    // ── Physical key handling ────────────────────────────────────────────

    private void OnPhysicalKeyDown(object? sender, KeyEventArgs e)
    {
        // Marking the event handled during tunnelling keeps the bubble-phase registration of this
        // same handler from processing the key again.
        if (ProcessPhysicalKey(e))
            e.Handled = true;
    }

    private void OnPhysicalTextInput(object? sender, TextInputEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Text)) return;
        // ProcessPhysicalText always returns true, so every non-empty text input is marked
        // handled, including letters it ignored.
        if (ProcessPhysicalText(e.Text))
        {
            UpdateDisplay();
            e.Handled = true;
        }
    }

    protected virtual bool ProcessPhysicalKey(KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Back:
                // Backspace on an empty buffer changes nothing but is still reported as handled.
                if (_password.Length > 0)
                {
                    _password = _password[..^1];
                    UpdateDisplay();
                }
                return true;
            case Key.Escape:
                DoComplete(PageResult.Cancel);
                return true;
            case Key.Enter:
                DoComplete(PageResult.Accept);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Appends only digit characters, skips all others and stops at MaxLength; the caller refreshes
    /// the display.
    /// </summary>
    protected virtual bool ProcessPhysicalText(string text)
    {
        foreach (char c in text)
        {
            if (char.IsDigit(c))
            {
                if (_password.Length >= MaxLength) break;
                _password += c;
            }
        }

        return true;
    }
    /// <summary>
    /// Exposes the current buffer, which is empty again after every DoComplete.
    /// </summary>
    public string Password => _password;

    // ── Keyboard layout ──────────────────────────────────────────────────

    private void BuildKeyboard()
    {
        // Digit keys carry their value in KeyStrokes, while command keys have only a Caption.
        // Keyboard_KeyPressed matches command keys by caption text, so renaming a caption here
        // needs the same change there.
        var keys = new List<KeyboardKey>
        {
            // Row 0 — 1 2 3 | CLEAR
            new KeyboardKey { Row=0, Column=0, Caption="1", KeyStrokes="1" },
            new KeyboardKey { Row=0, Column=1, Caption="2", KeyStrokes="2" },
            new KeyboardKey { Row=0, Column=2, Caption="3", KeyStrokes="3" },
            new KeyboardKey { Row=0, Column=3, Caption="CLEAR" },

            // Row 1 — 4 5 6 | BACKSPACE
            new KeyboardKey { Row=1, Column=0, Caption="4", KeyStrokes="4" },
            new KeyboardKey { Row=1, Column=1, Caption="5", KeyStrokes="5" },
            new KeyboardKey { Row=1, Column=2, Caption="6", KeyStrokes="6" },
            new KeyboardKey { Row=1, Column=3, Caption="BACKSPACE" },

            // Row 2 — 7 8 9 | CANCEL
            new KeyboardKey { Row=2, Column=0, Caption="7", KeyStrokes="7" },
            new KeyboardKey { Row=2, Column=1, Caption="8", KeyStrokes="8" },
            new KeyboardKey { Row=2, Column=2, Caption="9", KeyStrokes="9" },
            new KeyboardKey { Row=2, Column=3, Caption="CANCEL",
                              Background=Brushes.DarkRed,  Foreground=Brushes.White },

            // Row 3 — 0 | ENTER
            new KeyboardKey { Row=3, Column=1, ColumnSpan=1, Caption="0", KeyStrokes="0" },
            new KeyboardKey { Row=3, Column=3, Caption="ENTER",
                              Background=Brushes.DarkGreen, Foreground=Brushes.White },
        };

        // Row 3 fills only columns 1 and 3, which places '0' under '8' and leaves columns 0 and 2
        // empty.
        Keyboard.Rows = 4;
        Keyboard.Columns = 4;
        Keyboard.Keys = keys;
    }

    private void DoComplete(PageResult result)
    {
        if (result == PageResult.Accept)
        {
            // OnComplete receives the digits before the buffer is cleared below.
            OnComplete(result, _password);
        }
        else
        {
            OnComplete(result, null);
        }
        // The reset runs for both results, so the view starts each new entry empty.
        _password = string.Empty;
        UpdateDisplay();
    }

    // ── Event handlers ───────────────────────────────────────────────────

    private void Keyboard_KeyPressed(object? sender, CustomKeyboardControl.KeyboardKeyEventArgs e)
    {
        var key = e.Key;
        switch (key.Caption)
        {
            case "CLEAR":
                _password = string.Empty;
                UpdateDisplay();
                break;

            case "BACKSPACE":
                if (_password.Length > 0)
                {
                    _password = _password[..^1];
                    UpdateDisplay();
                }
                break;

            case "CANCEL":
                DoComplete(PageResult.Cancel);
                break;

            case "ENTER":
                DoComplete(PageResult.Accept);
                break;

            default:
                // Numeric digit key
                var text = key.KeyStrokes ?? key.Caption;
                // When KeyStrokes is null the caption is used instead; the digit filter and
                // MaxLength check are the same as in ProcessPhysicalText.
                if (!string.IsNullOrEmpty(text))
                {
                    foreach (char c in text)
                    {
                        if (char.IsDigit(c))
                        {
                            // This break leaves only the character loop, so UpdateDisplay still
                            // runs afterwards.
                            if (_password.Length >= MaxLength) break;
                            _password += c;
                        }
                    }
                    UpdateDisplay();
                }
                break;
        }
    }

    private void UpdateDisplay()
    {
        // Nothing is drawn while PasswordDisplay is null; otherwise one '*' is shown per digit, so
        // three digits show "***".
        if (PasswordDisplay != null)
            PasswordDisplay.Text = new string('*', _password.Length);
    }

    public override void OnActivated()
    {
        base.OnActivated();
        // Focuses the view and then the Keyboard control on each activation, repeating the focus
        // step taken on Loaded.
        Focus(NavigationMethod.Unspecified);
        Keyboard.Focus(NavigationMethod.Unspecified);
    }
}
