/*
 * Chooses a key's background: the key's own brush, else the keyboard control's brush, else white.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Media;

namespace IxvaLix.Controls;

public sealed class KeyboardBackgroundConverter : IMultiValueConverter
{
    public static KeyboardBackgroundConverter Instance { get; } = new();

    public object Convert(
        IList<object> values,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        // values[0] = Key.Background
        // values[1] = Control.Background
        var keyBg = values.Count > 0 ? values[0] as IBrush : null;
        var controlBg = values.Count > 1 ? values[1] as IBrush : null;

        // Values that are missing or are not brushes count as null, so a short or mistyped list
        // still ends at white.
        return keyBg ?? controlBg ?? Brushes.White;
    }
}
