/*
 * Describes one on-screen key: its grid cell and span, caption or image, optional brushes,
 * keystroke text and special-key value, and derived flags for how to show it.
 */
using Avalonia.Media;
namespace IxvaLix.Controls;

public class KeyboardKey
{
    public string Caption { get; set; } = string.Empty;
    public int Row { get; set; }
    public int Column { get; set; }
    public string? KeyStrokes { get; set; }

    public KeyboardSpecialKeys SpecialKey { get; set; }

    public IBrush? Background { get; set; }
    public IBrush? Foreground { get; set; }

    public IImage? Image { get; set; }
    public bool HasImage => Image != null;
    public bool HasCaption => !string.IsNullOrEmpty(Caption);
    /// <summary>
    /// The three Show flags exclude each other; a key with neither image nor caption gets all three
    /// false.
    /// </summary>
    public bool ShowIconWithText => HasImage && HasCaption;
    public bool ShowIconOnly => HasImage && !HasCaption;
    public bool ShowTextOnly => !HasImage && HasCaption;

    public object? Value { get; set; }
    
    /// <summary>
    /// Spans default to one cell.
    /// </summary>
    public int ColumnSpan { get; set; } = 1;
    public int RowSpan { get; set; } = 1;
    
    public bool IsVisible { get; set; } = true;
}
