using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Power;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel logging status to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ELoggingStatus}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ELoggingStatus}" />
	internal class LoggingStatusConverter : IEnumConverter<ELoggingStatus>
	{
		/// <summary>
		/// Converts the specified logging status to an equivalent string.
		/// </summary>
		/// <param name="value">The logging status.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotImplementedException">Support for the specified status has not been implemented.</exception>
		public string ToString(ELoggingStatus value)
		{
			// Statuses are exchanged as single-digit codes. This mapping must stay the exact
			// inverse of ToEnum.
			switch (value)
			{
				case ELoggingStatus.Complete:
					return "0";
				case ELoggingStatus.InProgess:
					return "1";
				case ELoggingStatus.WaitingForTrigger:
					return "2";
				// Statuses without a code here throw instead of sending a guessed value.
				default:
					throw new NotImplementedException("Support for the specified logging status has not been implemented.");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent logging status.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The value as a logging status.</returns>
		/// <exception cref="ArgumentException">Value has no matching logging status.</exception>
		public ELoggingStatus ToEnum(string value)
		{
			// A null or empty reply reaches the default branch and throws ArgumentException.
			switch (value)
			{
				case "0":
					return ELoggingStatus.Complete;
				case "1":
					return ELoggingStatus.InProgess;
				case "2":
					return ELoggingStatus.WaitingForTrigger;
				// Any code outside 0 to 2 is rejected, so a new status must be added here as well.
				default:
					throw new ArgumentException("Value has no matching logging status.");
			}
		}
	}
}
