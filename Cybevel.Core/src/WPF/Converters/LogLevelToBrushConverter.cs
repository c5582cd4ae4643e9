/*
 * Value converter that turns an ELogLevel into a brush for bindings by looking up a per-level key
 * in Application.Current.Resources. Each level has a resource key property set in XAML. A null
 * value, or a level whose key is null, yields DependencyProperty.UnsetValue, which lets the
 * binding fall back to its default. Conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Cybevel.Core.WPF.Converters
{
	public class LogLevelToBrushConverter : DependencyObject, IValueConverter
	{
		/// <summary>
		/// The brush properties are dependency properties, since the class derives from
		/// DependencyObject, so they can be bound in markup. Convert chooses its result from the
		/// resource key properties instead.
		/// </summary>
		public static readonly DependencyProperty InfoBrushProperty = DependencyProperty.Register(nameof(InfoBrush), typeof(Brush), typeof(LogLevelToBrushConverter));
		public static readonly DependencyProperty DebugBrushProperty = DependencyProperty.Register(nameof(DebugBrush), typeof(Brush), typeof(LogLevelToBrushConverter));
		public static readonly DependencyProperty WarnignBrushProperty = DependencyProperty.Register(nameof(WarningBrush), typeof(Brush), typeof(LogLevelToBrushConverter));
		public static readonly DependencyProperty ErrorBrushProperty = DependencyProperty.Register(nameof(ErrorBrush), typeof(Brush), typeof(LogLevelToBrushConverter));

		public string? InfoBrushResourceKey { get; set; }
		public string? DebugBrushResourceKey { get; set; }
		public string? WarningBrushResourceKey { get; set; }
		public string? ErrorBrushResourceKey { get; set; }

		public Brush? InfoBrush
		{
			get { return (Brush?)GetValue(InfoBrushProperty); }
			set { SetValue(InfoBrushProperty, value); }
		}
		public Brush? DebugBrush
		{
			get { return (Brush?)GetValue(DebugBrushProperty); }
			set { SetValue(DebugBrushProperty, value); }
		}
		public Brush? WarningBrush
		{
			get { return (Brush?)GetValue(WarnignBrushProperty); }
			set { SetValue(WarnignBrushProperty, value); }
		}
		public Brush? ErrorBrush
		{
			get { return (Brush?)GetValue(ErrorBrushProperty); }
			set { SetValue(ErrorBrushProperty, value); }
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			//validate inputs
			var logLevel = (Cybevel.Core.Logging.ELogLevel?)value;
			// A null value becomes an empty nullable here and gives UnsetValue rather than a
			// brush.
			if (!logLevel.HasValue) { return DependencyProperty.UnsetValue; }

			switch (logLevel)
			{
				case Cybevel.Core.Logging.ELogLevel.Debug:
					if (DebugBrushResourceKey is null) { return DependencyProperty.UnsetValue; }
					// The resource is looked up at each conversion, so the result reflects the
					// application resources at that moment.
					return Application.Current.Resources[DebugBrushResourceKey];

				case Cybevel.Core.Logging.ELogLevel.Info:
					if (InfoBrushResourceKey is null) { return DependencyProperty.UnsetValue; }
					return Application.Current.Resources[InfoBrushResourceKey];

				case Cybevel.Core.Logging.ELogLevel.Warning:
					if (WarningBrushResourceKey is null) { return DependencyProperty.UnsetValue; }
					return Application.Current.Resources[WarningBrushResourceKey];

				case Cybevel.Core.Logging.ELogLevel.Error:
					if (ErrorBrushResourceKey is null) { return DependencyProperty.UnsetValue; }
					return Application.Current.Resources[ErrorBrushResourceKey];
			}

			// Any level outside these four cases reaches this throw.
			throw new NotImplementedException();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// There is no reverse mapping, so bindings using this converter must be OneWay.
			throw new NotImplementedException();
		}
	}
}
