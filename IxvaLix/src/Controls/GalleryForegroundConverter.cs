/*
 * Picks the text brush for a gallery item from up to four bound values: the item's own brush, its
 * selected flag, the gallery's brush and the gallery's selected brush.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Media;

namespace IxvaLix.Controls;

public sealed class GalleryForegroundConverter : IMultiValueConverter
{
    public static GalleryForegroundConverter Instance { get; } = new();

    public object Convert(
        IList<object> values,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        var itemFg = values.Count > 0 ? values[0] as IBrush : null;
        var isSelected = values.Count > 1 && values[1] is true;
        var galleryFg = values.Count > 2 ? values[2] as IBrush : null;
        var selectedFg = values.Count > 3 ? values[3] as IBrush : null;

        // A selected item gets the selected brush only when one is set; otherwise it falls through
        // to the normal chain, which ends at black when every brush is missing.
        if (isSelected && selectedFg != null)
            return selectedFg;

        return itemFg ?? galleryFg ?? Brushes.Black;
    }
}
