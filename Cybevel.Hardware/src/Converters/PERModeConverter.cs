using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Polarization;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel polarization extinction ratio mode to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{EPERMode}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{EPERMode}" />
	internal class PERModeConverter : IEnumConverter<EPERMode>
	{
		/// <summary>
		/// Converts the specified PER mode to an equivalent string.
		/// </summary>
		/// <param name="value">The PER mode.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified mode has not been implemented.</exception>
		public string ToString(EPERMode value)
		{
			// The text is lower case and must match the strings ToEnum expects, for example Fast
			// becomes "fast".
			switch (value)
			{
				case EPERMode.Fast:
					return "fast";
				case EPERMode.Standard:
					return "standard";
				// Modes without a case throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified PER mode has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent PER mode.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a PER mode.</returns>
		/// <exception cref="ArgumentException">Value has no matching PER mode.</exception>
		public EPERMode ToEnum(string value)
		{
			// Comparison is case-sensitive, so "Fast" or "FAST" is rejected.
			switch (value)
			{
				case "fast":
					return EPERMode.Fast;
				case "standard":
					return EPERMode.Standard;
				// Unrecognised text throws instead of defaulting to Standard.
				default:
					throw new ArgumentException("Value has no matching PER mode.");
			}
		}
	}
}
