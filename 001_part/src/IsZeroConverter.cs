/*
 * Converts a bound value to true only when it is a boxed int equal to zero; null, a long 0 or the
 * string "0" all give false, and converting back throws.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Styling;

namespace BackEnd;

/// <summary>
/// 零值转换器 - 将0转换为true，其他值转换为false
/// </summary>
public sealed class IsZeroConverter : IValueConverter
{
    public object? Convert(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture
    ) => value is int intValue && intValue == 0;

    public object? ConvertBack(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture
    ) => throw new NotSupportedException();
}
