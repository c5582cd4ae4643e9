using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Power;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel reading mode to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{EReadingMode}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{EReadingMode}" />
	internal class ReadingModeConverter : IEnumConverter<EReadingMode>
	{
		/// <summary>
		/// Converts the specified reading mode to an equivalent string.
		/// </summary>
		/// <param name="value">The reading mode.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified mode has not been implemented.</exception>
		public string ToString(EReadingMode value)
		{
			// The text is the unit the reading is expressed in. For example, IL is reported in
			// "dB" and absolute power in "dBm".
			switch (value)
			{
				case EReadingMode.Power:
					return "dBm";
				case EReadingMode.PowerInWatts:
					return "watt";
				case EReadingMode.IL:
					return "dB";
				// Modes without a unit text throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified reading mode has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent reading mode.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a reading mode.</returns>
		/// <exception cref="ArgumentException">Value has no matching reading mode.</exception>
		public EReadingMode ToEnum(string value)
		{
			// Matching is case-sensitive. "dB" and "dBm" differ only in casing-sensitive suffixes,
			// so the exact strings matter.
			switch (value)
			{
				case "dBm":
					return EReadingMode.Power;
				case "watt":
					return EReadingMode.PowerInWatts;
				case "dB":
					return EReadingMode.IL;
				// Unrecognised units throw instead of falling back to absolute power.
				default:
					throw new ArgumentException("Value has no matching reading mode.");
			}
		}
	}
}
