using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Source;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel source state to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ESourceState}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ESourceState}" />
	internal class SourceStateConverter : IEnumConverter<ESourceState>
	{
		/// <summary>
		/// Converts the specified source state to an equivalent string.
		/// </summary>
		/// <param name="value">The source state.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified state has not been implemented.</exception>
		public string ToString(ESourceState value)
		{
			// Off and on are exchanged as "0" and "1". This must stay the inverse of ToEnum.
			switch (value)
			{
				case ESourceState.Off:
					return "0";
				case ESourceState.On:
					return "1";
				// States without a code throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified source state has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent source state.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a source state.</returns>
		/// <exception cref="ArgumentException">Value has no matching source state.</exception>
		public ESourceState ToEnum(string value)
		{
			// Only the exact texts "0" and "1" are accepted. "ON", "true" or " 1" throw.
			switch (value)
			{
				case "0":
					return ESourceState.Off;
				case "1":
					return ESourceState.On;
				// Unrecognised text throws instead of assuming the source is off.
				default:
					throw new ArgumentException("Value has no matching source state.");
			}
		}
	}
}
