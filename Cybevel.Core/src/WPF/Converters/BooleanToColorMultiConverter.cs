using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace Cybevel.Core.WPF.Converters
{
    /// <summary>
    /// Converts a <see cref="Boolean"/> to a <see cref="Color"/>. If both input <see cref="Boolean"/> values is <see langword="true"/>, <see cref="TrueColor"/> is used, if only one value is true <see cref="PrimaryFalseColor"/>, otherwise <see cref="SecondaryFalseColor"/>.
    /// </summary>
    public class BooleanToColorMultiConverter : IMultiValueConverter
    {
        private Color trueColor;
        private Color primaryFalseColor;
        private Color secondaryFalseColor;

        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        public Color TrueColor
        {
            get { return trueColor; }
            set { trueColor = value; }
        }

        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        public Color PrimaryFalseColor
        {
            get { return primaryFalseColor; }
            set { primaryFalseColor = value; }
        }

        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        public Color SecondaryFalseColor
        {
            get { return secondaryFalseColor; }
            set { secondaryFalseColor = value; }
        }

        /// <summary>
        /// Converts the <see cref="Boolean"/> values to one of the defined <see cref="Color"/>s . If both input <see cref="Boolean"/> values are <see langword="true"/>, the method will
        /// return the value of <see cref="TrueColor"/>, <see cref="PrimaryFalseColor"/> if only one is true, and <see cref="SecondaryFalseColor"/> otherwise.
        /// </summary>
        /// <param name="values"><see cref="Boolean"/> values to check.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>
        /// If both <paramref name="values"/> are <see langword="true"/>, this method will return the value of <see cref="TrueColor"/>, <see cref="PrimaryFalseColor"/> if only one is false, otherwise the result of <see cref="SecondaryFalseColor"/>.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires at least two values; more are ignored.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            bool? firstValue = (bool?)values[0];
            bool? secondValue = (bool?)values[1];

            // A single null value falls through; for example, (null, false) gives the secondary
            // colour and (null, true) the primary.
            if (firstValue == null && secondValue == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // One true value gives the primary colour; both false give the secondary colour.
            if (firstValue == true && secondValue == true)
            {
                // Colours not set return default(Color), which is transparent black.
                return trueColor;
            }
            else if (firstValue == true || secondValue == true)
            {
                return primaryFalseColor;
            }
            else
            {
                return secondaryFalseColor;
            }
        }

        /// <inheritdoc/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
