using Cybevel.Hardware.Devices.ReturnLoss.Trace;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cybevel.Hardware.Converters
{
	/// <summary>
	/// JSONRLMTypeConverter.
	/// Implements the <see cref="JsonConverter{ERLMType}" />.
	/// </summary>
	/// <seealso cref="JsonConverter{ERLMType}" />
	internal class JSONRLMTypeConverter : JsonConverter<ERLMType>
	{
		/// <summary>
		/// Reads the specified reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="typeToConvert">The type to convert.</param>
		/// <param name="options">The options.</param>
		/// <returns>ERLMType.</returns>
		/// <exception cref="NotImplementedException"></exception>
		public override ERLMType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			// Only these two exact, case-sensitive strings are accepted. Any other string,
			// including a different casing, throws instead of falling back to a default.
			switch (reader.GetString())
			{
				// These texts must match the ones written by Write below, so that a serialized
				// value reads back as the same enum member.
				case "Single-Mode":
					return ERLMType.SingleMode;
				case "Multi-Mode":
					return ERLMType.Multimode;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Writes the specified writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="value">The value.</param>
		/// <param name="options">The options.</param>
		/// <exception cref="NotImplementedException"></exception>
		public override void Write(Utf8JsonWriter writer, ERLMType value, JsonSerializerOptions options)
		{
			// Every value is written as a JSON string, never as its numeric enum value. Read
			// depends on this because it calls GetString.
			switch (value)
			{
				case ERLMType.SingleMode:
					writer.WriteStringValue("Single-Mode");
					break;
				case ERLMType.Multimode:
					writer.WriteStringValue("Multi-Mode");
					break;
				// Enum members without a case here cannot be serialized and throw.
				default:
					throw new NotImplementedException();
			}
		}

	}
}
