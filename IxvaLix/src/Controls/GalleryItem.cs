/*
 * Holds what one gallery cell shows: image, caption, optional brushes, a selection flag,
 * visibility and an attached value.
 */
using Avalonia.Media;

namespace IxvaLix.Controls;

public class GalleryItem
{
    public IImage? Image { get; set; }

    public object? Value { get; set; }

    public bool IsSelected { get; set; }

    public IBrush? Background { get; set; }

    public IBrush? Foreground { get; set; }

    public string Caption { get; set; } = string.Empty;

    public bool IsVisible { get; set; } = true;
}
