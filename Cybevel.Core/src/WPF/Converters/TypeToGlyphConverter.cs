/*
 * Maps a bound value to a glyph by looking up its runtime type in a list of type–glyph pairs
 * filled from XAML.
 */
using Cybevel.Core.Presentation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cybevel.Core.WPF.Converters
{
	public class TypeToGlyphConverter : IValueConverter
	{
		public List<TypeGlyphPair> TypeGlyphPairs { get; } = new();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Matches the exact runtime type only, so a subclass does not match its base type's
			// pair. When several pairs match, the first in list order wins.
			var match = TypeGlyphPairs.FirstOrDefault(pair => pair.Type == value.GetType());
			if (match is not null)
			{
				return match.Glyph;
			}

			throw new NotImplementedException("No matching glyph for type " + value.ToString());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
