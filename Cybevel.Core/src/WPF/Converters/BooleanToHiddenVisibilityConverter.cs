using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cybevel.Core.WPF.Converters
{
    /// <summary>
    /// Converts a boolean value to a <see cref="Visibility"/> value based on a conditional matching.
    /// </summary>
    public class BooleanToHiddenVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts the incomning <see cref="bool"/> to a <see cref="Visibility"/> value.
        /// </summary>
        /// <param name="value">The <see cref="bool"/> to be converted.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Visibility.Hidden if the input is false, Visibility.Visible otherwise.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool input throws here, because there is no null check.
            if((bool)value)
            {
                return Visibility.Visible;
            }
            else
            {
                // Hidden keeps the element's layout space, unlike Collapsed.
                return Visibility.Hidden;
            }
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
