using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Polarization;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel polarization state to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{EPolarizationState}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{EPolarizationState}" />
	internal class PolarizationStateConverter : IEnumConverter<EPolarizationState>
	{
		/// <summary>
		/// Converts the specified polarization state to an equivalent string.
		/// </summary>
		/// <param name="value">The polarization state.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified state has not been implemented.</exception>
		public string ToString(EPolarizationState value)
		{
			// States are sent as digit codes 0 to 5, in the order horizontal, vertical, +45, -45,
			// right-hand circular, left-hand circular.
			switch (value)
			{
				case EPolarizationState.Horizontal:
					return "0";
				case EPolarizationState.Vertical:
					return "1";
				case EPolarizationState.Positive45:
					return "2";
				case EPolarizationState.Negative45:
					return "3";
				case EPolarizationState.RightHandCircular:
					return "4";
				case EPolarizationState.LeftHandCircular:
					return "5";
				// Any member without a code, Unknown included, throws and is never sent.
				default:
					throw new NotImplementedException("Support for the specified polarization state has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent polarization state.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a polarization state.</returns>
		/// <exception cref="ArgumentException">Value has no matching polarization state.</exception>
		public EPolarizationState ToEnum(string value)
		{
			// Only single-digit codes are accepted. Text like "01" or " 1" throws.
			switch (value)
			{
				case "0":
					return EPolarizationState.Horizontal;
				case "1":
					return EPolarizationState.Vertical;
				case "2":
					return EPolarizationState.Positive45;
				case "3":
					return EPolarizationState.Negative45;
				case "4":
					return EPolarizationState.RightHandCircular;
				case "5":
					return EPolarizationState.LeftHandCircular;
				case "6":
					return EPolarizationState.Unknown;
				// Codes above 6, as well as empty or null text, are rejected.
				default:
					throw new ArgumentException("Value has no matching polarization state.");
			}
		}
	}
}
