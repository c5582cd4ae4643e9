using System;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Data;

namespace Cybevel.Core.WPF.Converters
{
    /// <summary>
    /// Converts a boolean value to a string. The actual strings can be manually set by <see cref="FalseText"/> an <see cref="TrueText"/>.
    /// </summary>
    public class BooleanToTextConverter : Freezable, IValueConverter
    {
        /// <summary>
        /// The underlying <see cref="DependencyProperty"/> for <see cref="FalseText"/>.
        /// </summary>
        public static readonly DependencyProperty FalseTextProperty = DependencyProperty.Register("FalseText", typeof(string), typeof(BooleanToTextConverter));

        /// <summary>
        /// The underlying <see cref="DependencyProperty"/> for <see cref="TrueText"/>.
        /// </summary>
        public static readonly DependencyProperty TrueTextProperty = DependencyProperty.Register("TrueText", typeof(string), typeof(BooleanToTextConverter));

        /// <summary>
        /// Text to be returned if the input is false.
        /// </summary>
        public string FalseText
        {
            get { return (string)GetValue(FalseTextProperty); }
            set { SetValue(FalseTextProperty, value); }
        }

        /// <summary>
        /// Text to be returned if the input is true.
        /// </summary>
        public string TrueText
        {
            get { return (string)GetValue(TrueTextProperty); }
            set { SetValue(TrueTextProperty, value); }
        }

        /// <summary>
        /// Converts the incomning <see cref="bool"/> to a string.
        /// </summary>
        /// <param name="value">The <see cref="bool"/> to be converted.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>The appropriate string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool or null; any other type throws InvalidCastException.
            bool? boolValue = (bool?)value;

            if (boolValue == null)
            {
                // Null gives an empty string, while a text that is not set gives null.
                return string.Empty;
            }

            // The texts are dependency properties, so as a Freezable resource they can be
            // data-bound.
            return (bool)boolValue == true ? TrueText : FalseText;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            // Freezable needs this to create copies when the converter is cloned or frozen.
            return new BooleanToTextConverter();
        }
    }
}
