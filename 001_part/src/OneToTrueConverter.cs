/*
 * Converts a value to true only when it is an int equal to 1; any other value, including null or a
 * long 1, yields false, and converting back throws.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace BackEnd;

public sealed class OneToTrueConverter : IValueConverter
{        
    public OneToTrueConverter() { }

    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is int intValue && intValue == 1;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
