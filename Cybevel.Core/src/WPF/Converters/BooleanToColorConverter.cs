using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cybevel.Core.WPF.Converters
{
    /// <summary>
    /// Converts a <see cref="Boolean"/> to a <see cref="Color"/>. If the input <see cref="Boolean"/> value is <see langword="true"/>, <see cref="TrueColor"/> is used, otherwise <see cref="FalseColor"/>.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        public Color FalseColor { get; set; }
        
        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        public Color TrueColor { get; set; }

        /// <summary>
        /// Converts a <see cref="Boolean"/> value to one of the two <see cref="Color"/>s. If the input <see cref="Boolean"/> value is <see langword="true"/>, the method will
        /// return the value of <see cref="TrueColor"/>, otherwise it will return <see cref="FalseColor"/>.
        /// </summary>
        /// <param name="value">The <see cref="Boolean"/> value to check.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>
        /// If <paramref name="value"/> is <see langword="true"/>, this method will return the value of <see cref="TrueColor"/>, otherwise the result of <see cref="FalseColor"/>.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives UnsetValue; a value that is not a bool throws InvalidCastException.
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Colours not set are default(Color), which is transparent black, not UnsetValue.
            return (bool)value == true ? TrueColor : FalseColor;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
