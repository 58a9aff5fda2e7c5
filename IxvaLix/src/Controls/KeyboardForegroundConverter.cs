/*
 * Chooses a key's text brush: the key's own brush, else the keyboard control's brush, else black.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Media;

namespace IxvaLix.Controls;

public sealed class KeyboardForegroundConverter : IMultiValueConverter
{
    public static KeyboardForegroundConverter Instance { get; } = new();

    public object Convert(
        IList<object> values,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        // values[0] = Key.Foreground
        // values[1] = Control.Foreground
        var keyFg = values.Count > 0 ? values[0] as IBrush : null;
        var controlFg = values.Count > 1 ? values[1] as IBrush : null;

        // Values that are missing or are not brushes count as null, so a short or mistyped list
        // still ends at black.
        return keyFg ?? controlFg ?? Brushes.Black;
    }
}
