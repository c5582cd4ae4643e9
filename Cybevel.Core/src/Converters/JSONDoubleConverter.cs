/*
 * Lets System.Text.Json read a double from either a JSON number or a JSON string, and writes every
 * double back as a JSON string. One JSONDoubleStringConverter instance supplies the string
 * conversion in both directions.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cybevel.Core.Converters;

public class JSONDoubleConverter : JsonConverter<double>
{
    private readonly JSONDoubleStringConverter jsonDoubleStringConverter;
    public JSONDoubleConverter()
    {
        jsonDoubleStringConverter = new();
    }

    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            var stringValue = reader.GetString();
            try
            {
                return jsonDoubleStringConverter.ConvertStringToDouble(stringValue);
            }
            catch (Exception ex)
            {
                // Any failure in the string conversion is rethrown as JsonException, with the
                // original exception kept as the inner one, so the serializer reports it as a JSON
                // error.
                throw new JsonException($"Unable to convert \"{stringValue}\" to System.Double.", ex);
            }
        }
        else
        {
            // Number tokens are read directly, and GetDouble throws for any other token kind.
            return reader.GetDouble();
        }
    }

    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(jsonDoubleStringConverter.ConvertDoubleToString(value));
    }
}
