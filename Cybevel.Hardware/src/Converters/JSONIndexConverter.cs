/*
 * JSON converter for integer fields that reads numbers leniently and writes them as plain JSON
 * numbers.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cybevel.Hardware.Converters
{
    internal class JSONIndexConverter : JsonConverter<int>
    {
        public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // For a number token that does not fit an Int32, such as 2.5 or 3000000000,
            // TryGetInt32 returns false and the value reads as 0 instead of failing.
            if (reader.TryGetInt32(out var result))
            {
                return result;
            }
            else
            {
                return 0;
            }
        }

        public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(value);
        }
    }
}
