using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.ReturnLoss;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel Position B (Return Loss meter reference plane) mode to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{EPositionBMode}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{EPositionBMode}" />
	internal class PositionBConverter : IEnumConverter<EPositionBMode>
	{
		/// <summary>
		/// Converts the specified Position B mode to an equivalent string.
		/// </summary>
		/// <param name="value">The Position B mode.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified mode has not been implemented.</exception>
		public string ToString(EPositionBMode value)
		{
			// The text is lower case and must match the strings in ToEnum. For example, EOF
			// becomes "eof".
			switch (value)
			{
				case EPositionBMode.EOF:
					return "eof";
				case EPositionBMode.Zero:
					return "zero";
				// Modes without a case throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified position B mode has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent position B mode.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a position B mode.</returns>
		/// <exception cref="ArgumentException">Value has no matching position B mode.</exception>
		public EPositionBMode ToEnum(string value)
		{
			// Matching is exact and case-sensitive, so "EOF" in upper case is rejected.
			switch (value)
			{
				case "eof":
					return EPositionBMode.EOF;
				case "zero":
					return EPositionBMode.Zero;
				// Unrecognised text throws instead of defaulting to one of the two reference
				// planes.
				default:
					throw new ArgumentException("Value has no matching position B mode.");
			}
		}
	}
}
