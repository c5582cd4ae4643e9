/*
 * Maps the ELogLevel in the first bound value to a brush from the application's resources, with
 * one configurable key per level. Values that are not ELogLevel, and levels whose key is unset,
 * yield UnsetValue. A level outside the four handled cases throws NotSupportedException.
 */
using Cybevel.Core.Logging;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cybevel.Core.ModernWpf.Converters;

public class LogLevelToBrushThemeAwareConverter : IMultiValueConverter
{
    public string? InfoBrushResourceKey { get; set; }

    public string? DebugBrushResourceKey { get; set; }

    public string? WarningBrushResourceKey { get; set; }

    public string? ErrorBrushResourceKey { get; set; }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Only values[0] is read. Any other type, including null, returns UnsetValue before the
        // switch.
        if (values[0] is not ELogLevel logLevel)
        {
            return DependencyProperty.UnsetValue;
        }

        switch (logLevel)
        {
            case ELogLevel.Debug:
                if (DebugBrushResourceKey is null)
                {
                    return DependencyProperty.UnsetValue;
                }
                // Uses the Resources indexer rather than TryFindResource. A key missing from that
                // dictionary yields null instead of UnsetValue.
                return Application.Current.Resources[DebugBrushResourceKey];
            case ELogLevel.Info:
                if (InfoBrushResourceKey is null)
                {
                    return DependencyProperty.UnsetValue;
                }
                return Application.Current.Resources[InfoBrushResourceKey];
            case ELogLevel.Warning:
                if (WarningBrushResourceKey is null)
                {
                    return DependencyProperty.UnsetValue;
                }
                return Application.Current.Resources[WarningBrushResourceKey];
            case ELogLevel.Error:
                if (ErrorBrushResourceKey is null)
                {
                    return DependencyProperty.UnsetValue;
                }
                return Application.Current.Resources[ErrorBrushResourceKey];
        }

        // Reached only for a value outside Debug, Info, Warning and Error, such as an integer cast
        // to ELogLevel.
        throw new NotSupportedException();
    }

    /// <summary>
    /// The conversion is one-way.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
