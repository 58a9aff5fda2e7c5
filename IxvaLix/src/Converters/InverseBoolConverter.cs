/*
 * Binding converter that negates booleans for one-way use; the shared Instance lets bindings reuse
 * one object.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace IxvaLix.Converters;

public class InverseBoolConverter : IValueConverter
{
    public static readonly InverseBoolConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        if (value is bool boolean)
            return !boolean;

        // Non-bool input, including null, yields false.
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotSupportedException();
    }
}
