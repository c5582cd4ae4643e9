using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.ReturnLoss;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel length mode to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ELengthMode}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ELengthMode}" />
	internal class LengthModeConverter : IEnumConverter<ELengthMode>
	{
		/// <summary>
		/// Converts the specified length mode to an equivalent string.
		/// </summary>
		/// <param name="value">The length mode.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified mode has not been implemented.</exception>
		public string ToString(ELengthMode value)
		{
			// The returned text is the upper bound of the range in metres. For example,
			// LessThan4km becomes "4000".
			switch (value)
			{
				case ELengthMode.LessThan100m:
					return "100";
				case ELengthMode.LessThan500m:
					return "500";
				case ELengthMode.LessThan1500m:
					return "1500";
				case ELengthMode.LessThan4km:
					return "4000";
				// New length modes need a case here and in ToEnum, or they throw in one direction.
				default:
					throw new NotImplementedException("Support for the specified length mode has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent length mode.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a length mode.</returns>
		/// <exception cref="ArgumentException">Value has no matching length mode.</exception>
		public ELengthMode ToEnum(string value)
		{
			// Matching is exact, so "4000" is accepted but "4 km", "4000.0" and " 4000" are not.
			switch (value)
			{
				case "100":
					return ELengthMode.LessThan100m;
				case "500":
					return ELengthMode.LessThan500m;
				case "1500":
					return ELengthMode.LessThan1500m;
				case "4000":
					return ELengthMode.LessThan4km;
				// Unrecognised text throws rather than picking the nearest range.
				default:
					throw new ArgumentException("Value has no matching length mode.");
			}
		}
	}
}
