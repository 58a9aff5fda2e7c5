/*
 * Chooses a gallery item's background from up to four bound values: the item's own brush, a
 * selected flag, the gallery brush and the selected brush.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IxvaLix.Controls;

public sealed class GalleryBackgroundConverter : IMultiValueConverter
{
    public static GalleryBackgroundConverter Instance { get; } = new GalleryBackgroundConverter();

    public object Convert(IList<object> values, Type targetType, object? parameter, CultureInfo culture)
    {
        var itemBg = values.Count > 0 ? values[0] as IBrush : null;
        // Only an actual true bool counts as selected. A missing or non-bool value means not
        // selected.
        var isSelected = values.Count > 1 && values[1] is bool b && b;
        var galleryBg = values.Count > 2 ? values[2] as IBrush : null;
        var selectedBg = values.Count > 3 ? values[3] as IBrush : null;

        if (isSelected && selectedBg is not null)
            return selectedBg;

        // Falls back from the item brush to the gallery brush, then to white.
        return itemBg ?? galleryBg ?? Brushes.White;
    }
}
