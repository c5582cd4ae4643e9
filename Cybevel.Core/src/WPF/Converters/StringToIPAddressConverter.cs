/*
 * Converts between text and IPAddress for bindings. Convert uses IPAddress.Parse, which throws
 * FormatException on text that is not an address, and ConvertBack calls ToString.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows.Data;

namespace Cybevel.Core.WPF.Converters
{
	public class StringToIPAddressConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return IPAddress.Parse((string)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ((IPAddress)value).ToString();
		}
	}
}
