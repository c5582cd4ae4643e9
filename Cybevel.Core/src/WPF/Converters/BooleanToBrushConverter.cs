using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cybevel.Core.WPF.Converters
{
    /// <summary>
    /// Converts a <see cref="Boolean"/> to a <see cref="Brush"/>. If the input <see cref="Boolean"/> value is <see langword="true"/>, <see cref="TrueBrush"/> is used, otherwise <see cref="FalseBrush"/>.
    /// In this class the colors of the <see cref="Brush"/>es can be defined separately by <see cref="TrueColor"/> and <see cref="FalseColor"/>.
    /// </summary>
    public class BooleanToBrushConverter : IValueConverter
    {
        /// <summary>
        /// The retrieved <see cref="SolidColorBrush"/> in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        private SolidColorBrush? falseBrush;

        /// <summary>
        /// The retrieved <see cref="SolidColorBrush"/> in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        private SolidColorBrush? trueBrush;

        /// <summary>
        /// The <see cref="SolidColorBrush"/> returned in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        private SolidColorBrush? fallbackBrush;

        /// <summary>
        /// The defined <see cref="Color"/> in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        private Color? falseColor;

        /// <summary>
        /// The defined <see cref="Color"/> in case the <see cref="Boolean"/> value is <see langword="true"/>.
        /// </summary>
        private Color? trueColor;

        /// <summary>
        /// The defined <see cref="Color"/> in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        private Color? fallbackColor;

        /// <summary>
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        public Color? FalseColor
        {
            get { return falseColor; }
            set
            {
                falseColor = value;
                // Each colour setter builds a new brush, replacing any brush assigned directly
                // before; setting null clears the brush.
                falseBrush = falseColor != null ? new SolidColorBrush(falseColor.Value) : null;
            }
        }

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
        /// Gets of sets a <see cref="Color"/> to be focused on in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        public Color? FallbackColor
        {
            get { return fallbackColor; }
            set
            {
                fallbackColor = value;
                fallbackBrush = fallbackColor != null ? new SolidColorBrush(fallbackColor.Value) : null;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SolidColorBrush"/> that is returned in case the <see cref="Boolean"/> value is <see langword="false"/>.
        /// </summary>
        public SolidColorBrush? FalseBrush 
        { 
            get { return falseBrush; }
            set  
            { 
                falseBrush = value; 
                // Keeps the colour in step with the brush, so the colour getter reports the colour
                // of an assigned brush.
                falseColor = falseBrush?.Color;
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
        /// Gets or sets the <see cref="SolidColorBrush"/> that is returned in case the <see cref="Boolean"/> value is <see langword="null"/>.
        /// </summary>
        public SolidColorBrush? FallbackBrush 
        { 
            get { return fallbackBrush; }
            set 
            { 
                fallbackBrush = value; 
                fallbackColor = fallbackBrush?.Color; 
            }
        }

        /// <summary>
        /// Converts a <see cref="Boolean"/> value to one of the two <see cref="Brush"/>es. If the input <see cref="Boolean"/> value is <see langword="true"/>, the method will
        /// return the value of <see cref="TrueBrush"/>, otherwise it will return <see cref="FalseBrush"/>.
        /// </summary>
        /// <param name="value">The <see cref="Boolean"/> value to check.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>
        /// If <paramref name="value"/> is <see langword="true"/>, this method will return the value of <see cref="TrueBrush"/>, otherwise the result of <see cref="FalseBrush"/>.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool, non-null value throws InvalidCastException here.
            bool? boolValue = (bool?)value;
            if (boolValue == null)
            {
                // Null input uses the fallback brush; UnsetValue makes the binding use its
                // FallbackValue or the property default.
                return FallbackBrush != null ? FallbackBrush : DependencyProperty.UnsetValue;
            }

            if((bool)boolValue)
            {
                // If the brush for this value is not set, the fallback brush is used, and
                // UnsetValue if neither is set.
                return trueBrush != null ? trueBrush : FallbackBrush != null ? FallbackBrush : DependencyProperty.UnsetValue;
            }
            else
            {
                return falseBrush != null ? falseBrush : FallbackBrush != null ? FallbackBrush : DependencyProperty.UnsetValue;
            }
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
