/*
 * Maps a bound int to an opacity for Avalonia bindings: 1 gives 0.5, and any other int or a
 * non-int value gives 1. Converting back always throws.
 */
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;
using System;
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Data.Converters;
using System.Globalization;
using System.Security.Principal;

namespace BackEnd;

public sealed class OpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if(value is int intValue)
        {
            // Both branches come out as double, because the ternary widens the int 1 to 1.0.
            return intValue == 1 ? 0.5 : 1;
        }
        return 1d;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
