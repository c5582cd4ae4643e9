/*
 * A multi-binding converter that picks a brush resource from the first bound value. It uses the
 * true key for true and the false key for false. It uses the fallback key when the value is not a
 * bool, or when the chosen key is unset or finds nothing. If no key applies it returns
 * DependencyProperty.UnsetValue, which makes the binding use its own fallback.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Cybevel.Core.ModernWpf.Converters;

public class BooleanToBrushThemeAwareConverter : IMultiValueConverter
{
    public string? TrueBrushResourceKey { get; set; }

    public string? FalseBrushResourceKey { get; set; }

    public string? FallbackBrushResourceKey { get; set; }


    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        object? result = null;

        // Only values[0] is read, and any further bound values are ignored.
        if (values[0] is not bool condition)
        {
            if (FallbackBrushResourceKey is not null)
            {
                return Application.Current.TryFindResource(FallbackBrushResourceKey);
            }

            return DependencyProperty.UnsetValue;
        }

        if (condition)
        {
            if (TrueBrushResourceKey is not null)
            {
                result = Application.Current.TryFindResource(TrueBrushResourceKey);
            }
        }
        else
        {
            if (FalseBrushResourceKey is not null)
            {
                result = Application.Current.TryFindResource(FalseBrushResourceKey);
            }
        }

        // Null here covers both an unset key and a failed lookup. For example, true with
        // TrueBrushResourceKey null falls to the fallback key.
        if (result is null)
        {
            if (FallbackBrushResourceKey is not null)
            {
                return Application.Current.TryFindResource(FallbackBrushResourceKey);
            }

            return DependencyProperty.UnsetValue;
        }

        return result;
    }

    /// <summary>
    /// The conversion is one-way.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
