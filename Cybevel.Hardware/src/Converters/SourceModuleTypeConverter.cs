using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Modular.Modules.Source;
using System;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// Cybevel source module type to <see cref="string"/> and vice versa functionality implementation.
	/// Implements the <see cref="IEnumConverter{ESourceModuleType}" />
	/// </summary>
	/// <seealso cref="IEnumConverter{ESourceModuleType}" />
	internal class SourceModuleTypeConverter : IEnumConverter<ESourceModuleType>
	{
		/// <summary>
		/// Converts the specified source type to an equivalent string.
		/// </summary>
		/// <param name="value">The source type.</param>
		/// <returns>The value as a string.</returns>
		/// <exception cref="NotSupportedException">Unsupported switch module type. Value: {value}.</exception>
		public string ToString(ESourceModuleType value)
		{
			// Unknown is sent as "LAS". ToEnum has no "LAS" case, so that text maps back to
			// Unknown through its default branch.
			switch (value)
			{
				case ESourceModuleType.LowPower:
					return "LED";
				case ESourceModuleType.MediumPower:
					return "MED";
				case ESourceModuleType.HighPower:
					return "HP";
				case ESourceModuleType.ELSFP:
					return "ELSFP";
				case ESourceModuleType.Unknown:
					return "LAS";
				// Only members not listed here throw. Unknown itself never does.
				default:
					throw new NotSupportedException($"Unsupported Switch Module Type. Value: {value}");
			}
		}

		/// <summary>
		/// Converts the specified string to an equivalent source type.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>The source type.</returns>
		public ESourceModuleType ToEnum(string value)
		{
			// Input is upper-cased first, so "led", "Led" and "LED" match alike. A null value
			// throws NullReferenceException here.
			switch (value.ToUpperInvariant())
			{
				case "LED":
					return ESourceModuleType.LowPower;
				case "MED":
					return ESourceModuleType.MediumPower;
				case "HP":
					return ESourceModuleType.HighPower;
				case "ESPLF":
				case "ELSFP":
					return ESourceModuleType.ELSFP;
				// Unrecognised text never throws and is reported as Unknown instead.
				default:
					return ESourceModuleType.Unknown;
			}
		}
	}
}
