using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.ReturnLoss;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel return loss mode to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ERLMode}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ERLMode}" />
	internal class RLModeConverter : IEnumConverter<ERLMode>
	{
		/// <summary>
		/// Converts the specified return loss mode to an equivalent string.
		/// </summary>
		/// <param name="value">The return loss mode.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified mode has not been implemented.</exception>
		public string ToString(ERLMode value)
		{
			// MaximumResolution is sent as "custom".
			switch (value)
			{
				case ERLMode.Fast:
					return "fast";
				case ERLMode.Standard:
					return "standard";
				case ERLMode.MaximumResolution:
					return "custom";
				// Modes without a case throw and are never sent.
				default:
					throw new NotImplementedException("Support for the specified RL mode has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent return loss mode.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a return loss mode.</returns>
		/// <exception cref="ArgumentException">Value has no matching RL mode.</exception>
		public ERLMode ToEnum(string value)
		{
			// Comparison is exact and case-sensitive.
			switch (value)
			{
				case "fast":
					return ERLMode.Fast;
				case "standard":
					return ERLMode.Standard;
				case "custom":
					return ERLMode.MaximumResolution;
				// Unrecognised text throws instead of defaulting to a mode.
				default:
					throw new ArgumentException("Value has no matching RL mode.");
			}
		}
	}
}
