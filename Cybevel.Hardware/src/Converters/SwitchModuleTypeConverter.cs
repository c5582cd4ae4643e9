using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel switch module type to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ESwitchModuleType}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ESwitchModuleType}" />
	internal class SwitchModuleTypeConverter : IEnumConverter<ESwitchModuleType>
	{
		/// <summary>
		/// Converts the specified switch type to an equivalent string.
		/// </summary>
		/// <param name="value">The switch type.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotSupportedException">Unsupported switch module type. Value: {value}.</exception>
		public string ToString(ESwitchModuleType value)
		{
			// The texts use mixed case. ToEnum upper-cases its input before comparing, so the
			// comparison there is case-insensitive.
			switch (value)
			{
				case ESwitchModuleType.MEMS:
					return "MEMSx";
				case ESwitchModuleType.Optomechnical:
					return "OPTx";
				case ESwitchModuleType.Relay:
					return "RLYx";
				// Unknown is sent as "ROUTe". When read back, that text falls into ToEnum's
				// default branch and maps to Unknown.
				case ESwitchModuleType.Unknown:
					return "ROUTe";
				default:
					throw new NotSupportedException($"Unsupported Switch Module Type. Value: {value}");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent switch type.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The switch type.</returns>
		public ESwitchModuleType ToEnum(string value)
		{
			// A null value throws NullReferenceException when upper-cased.
			switch (value.ToUpperInvariant())
			{
				case "MEMSX":
					return ESwitchModuleType.MEMS;
				case "OPTX":
					return ESwitchModuleType.Optomechnical;
				case "RLYX":
					return ESwitchModuleType.Relay;
				// Unrecognised text never throws and is reported as Unknown instead.
				default:
					return ESwitchModuleType.Unknown;
			}
		}
	}
}
