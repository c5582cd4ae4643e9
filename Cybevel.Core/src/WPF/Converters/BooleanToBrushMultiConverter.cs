using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace Cybevel.Core.WPF.Converters
{
    /// <summary>
    /// Converts a <see cref="Boolean"/> to a <see cref="Brush"/>. If both input <see cref="Boolean"/> values is <see langword="true"/>, <see cref="TrueBrush"/> is used, if only
    /// one value is true <see cref="PrimaryFalseBrush"/>, otherwise <see cref="SecondaryFalseBrush"/>.
    /// In this class the colors of the <see cref="Brush"/>es can be defined separately by <see cref="TrueColor"/>, <see cref="PrimaryFalseColor"/> and <see cref="SecondaryFalseColor"/>.
    /// </summary>
    public class BooleanToBrushMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// The retrieved <see cref="SolidColorBrush"/> in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        private SolidColorBrush? primaryFalseBrush;

        /// <summary>
        /// The retrieved <see cref="SolidColorBrush"/> in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        private SolidColorBrush? trueBrush;

        /// <summary>
        /// The retrieved <see cref="SolidColorBrush"/> in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        private SolidColorBrush? secondaryFalseBrush;

        /// <summary>
        /// The defined <see cref="Color"/> in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        private Color? primaryFalseColor;

        /// <summary>
        /// The defined <see cref="Color"/> in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        private Color? trueColor;

        /// <summary>
        /// The defined <see cref="Color"/> in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        private Color? secondaryFalseColor;

        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        public Color? TrueColor
        {
            get { return trueColor; }
            set
            {
                trueColor = value;
                trueBrush = trueColor != null ? new SolidColorBrush(trueColor.Value) : null;
            }
        }

        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        public Color? PrimaryFalseColor
        {
            get { return primaryFalseColor; }
            set
            {
                primaryFalseColor = value;
                primaryFalseBrush = primaryFalseColor != null ? new SolidColorBrush(primaryFalseColor.Value) : null;
            }
        }

        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        public Color? SecondaryFalseColor
        {
            get { return secondaryFalseColor; }
            set
            {
                secondaryFalseColor = value;
                secondaryFalseBrush = secondaryFalseColor != null ? new SolidColorBrush(secondaryFalseColor.Value) : null;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SolidColorBrush"/> that is returned in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        public SolidColorBrush? TrueBrush
        {
            get { return trueBrush; }
            set
            {
                trueBrush = value;
                trueColor = trueBrush?.Color;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SolidColorBrush"/> that is returned in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        public SolidColorBrush? PrimaryFalseBrush
        {
            get { return primaryFalseBrush; }
            set
            {
                primaryFalseBrush = value;
                primaryFalseColor = primaryFalseBrush?.Color;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SolidColorBrush"/> that is returned in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        public SolidColorBrush? SecondaryFalseBrush
        {
            get { return secondaryFalseBrush; }
            set
            {
                secondaryFalseBrush = value;
                secondaryFalseColor = secondaryFalseBrush?.Color;
            }
        }

        /// <summary>
        /// Converts the <see cref="Boolean"/> values to one of the <see cref="Brush"/>es. If both input <see cref="Boolean"/> values are <see langword="true"/>, the method will
        /// return the value of <see cref="TrueBrush"/>, <see cref="PrimaryFalseBrush"/> if only one is true, and <see cref="SecondaryFalseBrush"/> otherwise.
        /// </summary>
        /// <param name="values"><see cref="Boolean"/> values to check.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>
        /// If both <paramref name="values"/> are <see langword="true"/>, this method will return the value of <see cref="TrueBrush"/>, <see cref="PrimaryFalseBrush"/> if only one is false, otherwise the result of <see cref="SecondaryFalseBrush"/>.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly two values are expected; fewer throws IndexOutOfRangeException, and extra
            // values are ignored. Any value still unresolved gives UnsetValue.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            bool? firstValue = (bool?)values[0];
            bool? secondValue = (bool?)values[1];

            // Only when both values are null is the result UnsetValue; a single null value falls
            // through to the branches below.
            if (firstValue == null && secondValue == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // The branches are checked in order: both true gives the true brush; one true value
            // gives the primary brush; anything else gives the secondary brush. Example: (true,
            // false) and (null, true) both give the primary brush, (false, false) the secondary.
            if (firstValue == true && secondValue == true)
            {
                return trueBrush == null ? DependencyProperty.UnsetValue : trueBrush;
            }
            else if (firstValue == true || secondValue == true)
            {
                return primaryFalseBrush == null ? DependencyProperty.UnsetValue : primaryFalseBrush;
            }
            else
            {
                return secondaryFalseBrush == null ? DependencyProperty.UnsetValue : secondaryFalseBrush;
            }
        }

        /// <inheritdoc/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
