using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.General;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel trigger edge to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ETriggerEdge}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ETriggerEdge}" />
	internal class TriggerEdgeConverter : IEnumConverter<ETriggerEdge>
	{
		/// <summary>
		/// Converts the specified trigger edge to an equivalent string.
		/// </summary>
		/// <param name="value">The trigger edge.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified edge has not been implemented.</exception>
		public string ToString(ETriggerEdge value)
		{
			// Rising is "0" and falling is "1". This must stay the inverse of ToEnum.
			switch (value)
			{
				case ETriggerEdge.Rising:
					return "0";
				case ETriggerEdge.Falling:
					return "1";
				// Edges without a code throw, so new members need entries in both methods.
				default:
					throw new NotImplementedException("Support for the specified trigger edge has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent trigger edge.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a trigger edge.</returns>
		/// <exception cref="ArgumentException">Value has no matching trigger edge.</exception>
		public ETriggerEdge ToEnum(string value)
		{
			// Only the exact texts "0" and "1" are accepted. Null or empty text throws
			// ArgumentException.
			switch (value)
			{
				case "0":
					return ETriggerEdge.Rising;
				case "1":
					return ETriggerEdge.Falling;
				// Unrecognised text throws instead of assuming an edge.
				default:
					throw new ArgumentException("Value has no matching trigger edge.");
			}
		}
	}
}
