using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Power;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel trigger behaviour mode to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ETriggerBehaviourMode}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ETriggerBehaviourMode}" />
	internal class TriggerBehaviourModeConverter : IEnumConverter<ETriggerBehaviourMode>
	{
		/// <summary>
		/// Converts the specified trigger behaviour mode to an equivalent string.
		/// </summary>
		/// <param name="value">The trigger behaviour mode.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified mode has not been implemented.</exception>
		public string ToString(ETriggerBehaviourMode value)
		{
			// Mixed-case texts such as "SMEasur" are kept exactly. ToEnum compares them
			// case-sensitively, so both methods must use the same spelling.
			switch (value)
			{
				case ETriggerBehaviourMode.Ignore:
					return "IGNore";
				case ETriggerBehaviourMode.SingleMeasurement:
					return "SMEasur";
				case ETriggerBehaviourMode.FreeRun:
					return "FREErun";
				// Modes without a case throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified trigger behaviour mode has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent trigger behaviour mode.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a trigger behaviour mode.</returns>
		/// <exception cref="ArgumentException">Value has no matching trigger behaviour mode.</exception>
		public ETriggerBehaviourMode ToEnum(string value)
		{
			// The comparison is case-sensitive, with no upper-casing as in the module type
			// converters. A reply of "IGNORE" or "ignore" therefore throws.
			switch (value)
			{
				case "IGNore":
					return ETriggerBehaviourMode.Ignore;
				case "SMEasur":
					return ETriggerBehaviourMode.SingleMeasurement;
				case "FREErun":
					return ETriggerBehaviourMode.FreeRun;
				// Unrecognised text throws instead of defaulting to a trigger mode.
				default:
					throw new ArgumentException("Value has no matching trigger behaviour mode.");
			}
		}
	}
}
