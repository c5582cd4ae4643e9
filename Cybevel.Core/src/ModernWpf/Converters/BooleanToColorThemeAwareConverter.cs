/*
 * Picks a color resource from application resources by the first bound value, using the true or
 * false key. It falls back to the fallback key when the value is not a bool or the chosen lookup
 * gives null. If no key applies it returns DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cybevel.Core.ModernWpf.Converters;

public class BooleanToColorThemeAwareConverter : IMultiValueConverter
{
    public string? TrueColorResourceKey { get; set; }

    public string? FalseColorResourceKey { get; set; }

    public string? FallbackColorResourceKey { get; set; }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        object? result = null;

        if (values[0] is not bool condition)
        {
            if (FallbackColorResourceKey is not null)
            {
                // TryFindResource gives null for a missing key, so this path can return null
                // rather than UnsetValue.
                return Application.Current.TryFindResource(FallbackColorResourceKey);
            }

            return DependencyProperty.UnsetValue;
        }

        if (condition)
        {
            if (TrueColorResourceKey is not null)
            {
                result = Application.Current.TryFindResource(TrueColorResourceKey);
            }
        }
        else
        {
            if (FalseColorResourceKey is not null)
            {
                result = Application.Current.TryFindResource(FalseColorResourceKey);
            }
        }

        // For example, false with FalseColorResourceKey set to a key that is not found leaves
        // result null, and the fallback lookup runs.
        if (result is null)
        {
            if (FallbackColorResourceKey is not null)
            {
                return Application.Current.TryFindResource(FallbackColorResourceKey);
            }

            return DependencyProperty.UnsetValue;
        }

        return result;
    }

    /// <summary>
    /// The conversion is one-way.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
