using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Polarization;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel polarization mode to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{EPolarizationMode}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{EPolarizationMode}" />
	internal class PolarizationModeConverter : IEnumConverter<EPolarizationMode>
	{
		/// <summary>
		/// Converts the specified polarization mode to an equivalent string.
		/// </summary>
		/// <param name="value">The polarization mode.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified mode has not been implemented.</exception>
		public string ToString(EPolarizationMode value)
		{
			// These are the same lower-case texts used for PER modes. Each enum is converted by
			// its own converter even though the strings coincide.
			switch (value)
			{
				case EPolarizationMode.Fast:
					return "fast";
				case EPolarizationMode.Standard:
					return "standard";
				// Modes without a case throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified polarization mode has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent polarization mode.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a polarization mode.</returns>
		/// <exception cref="ArgumentException">Value has no matching polarization mode.</exception>
		public EPolarizationMode ToEnum(string value)
		{
			// Comparison is exact and case-sensitive. Surrounding whitespace or other casing falls
			// through to the exception.
			switch (value)
			{
				case "fast":
					return EPolarizationMode.Fast;
				case "standard":
					return EPolarizationMode.Standard;
				// Unrecognised text throws instead of being mapped to a default mode.
				default:
					throw new ArgumentException("Value has no matching polarization mode.");
			}
		}
	}
}
