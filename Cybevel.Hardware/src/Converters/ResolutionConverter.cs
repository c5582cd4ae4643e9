using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Power;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel measurement resolution to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{EResolution}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{EResolution}" />
	internal class ResolutionConverter : IEnumConverter<EResolution>
	{
		/// <summary>
		/// Converts the specified resolution to an equivalent string.
		/// </summary>
		/// <param name="value">The resolution.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified resolution has not been implemented.</exception>
		public string ToString(EResolution value)
		{
			// The digit is the number of decimal places. For example, TwoDigits becomes "2".
			switch (value)
			{
				case EResolution.OneDigit:
					return "1";
				case EResolution.TwoDigits:
					return "2";
				case EResolution.ThreeDigits:
					return "3";
				// Resolutions without a digit throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified resolution has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent resolution.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a resolution.</returns>
		/// <exception cref="ArgumentException">Value has no matching resolution.</exception>
		public EResolution ToEnum(string value)
		{
			// Only the single digits 1 to 3 are accepted. "0" or "4" throw.
			switch (value)
			{
				case "1":
					return EResolution.OneDigit;
				case "2":
					return EResolution.TwoDigits;
				case "3":
					return EResolution.ThreeDigits;
				// Null, empty or unrecognised text throws ArgumentException.
				default:
					throw new ArgumentException("Value has no matching resolution.");
			}
		}
	}
}
