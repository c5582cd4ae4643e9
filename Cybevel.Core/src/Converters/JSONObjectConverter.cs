using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Cybevel.Core.Attributes;
using Cybevel.Core.Utility;

namespace Cybevel.Core.Converters
{
    /// <summary>
    /// A custom JSON converter that supports mapping JSON onto a list of potential known types,
    /// as well as automatic conversion of strings of double values. 
    ///
    /// This implementation requires a bit more work to keep track of both the known object types and
    /// known array types. This is because both code paths require a <see cref="Type"/> object
    /// to use with the <see cref="JsonSerializer"/>. However, since we can't call the default serialization code,
    /// we need to implement handling of array types ourselves.
    /// </summary>
    public class JSONObjectConverter : JsonConverter<object?>
    {
        /// <summary>
        /// Order matters in both lists: the first candidate type that deserializes to a non-null
        /// value wins, so list more specific types first.
        /// </summary>
        private readonly IReadOnlyList<Type> knownTypes;
        private readonly IReadOnlyList<Type> knownArrayTypes;
        private readonly JSONSerializationHelper jsonSerializationHelper;
        private readonly JSONDoubleStringConverter jsonDoubleStringConverter;

        /// <summary>
        /// The lists are kept as given and are read again on every call to Read.
        /// </summary>
        public JSONObjectConverter(List<Type> knownTypes, List<Type> knownArrayTypes)
        {
            this.knownTypes = knownTypes;
            this.knownArrayTypes = knownArrayTypes;
            jsonSerializationHelper = new JSONSerializationHelper();
            jsonDoubleStringConverter = new JSONDoubleStringConverter();
        }

        public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.True:
                    return true;
                case JsonTokenType.False:
                    return false;
                case JsonTokenType.Number:
                    // Only whole numbers that fit in Int32 are returned, boxed as int. For
                    // example, 3 gives 3, while 3.5 or 3000000000 throws.
                    if (reader.TryGetInt32(out var i32))
                    {
                        return i32;
                    }
                    throw new NotImplementedException(
                        "JSON numbers that are not 32-bit integers are not currently supported.");
                case JsonTokenType.String:
                    var stringValue = reader.GetString();
                    // When the string converter accepts a string, the double is returned in its
                    // place. Any other string, including null, comes back as is.
                    if (!jsonDoubleStringConverter.TryConvertStringToDouble(stringValue, out var doubleValue))
                    {
                        return stringValue;
                    }

                    return doubleValue;
                case JsonTokenType.Null:
                    return null;
                default:
                {
                    // sufficiently evaluate json structure
                    using var jsonDocument = JsonDocument.ParseValue(ref reader);
                    var resolvedJsonElement = jsonDocument.RootElement;

                    if (resolvedJsonElement.ValueKind == JsonValueKind.Array)
                    {
                        // A JsonException makes the loop try the next type. Any other exception
                        // propagates. If every type fails or yields null, the array error below is
                        // thrown.
                        foreach (var type in knownArrayTypes)
                        {
                            try
                            {
                                var obj = JsonSerializer.Deserialize(resolvedJsonElement.GetRawText(),
                                    type, options);
                                if (obj != null)
                                    return obj;
                            }
                            catch (JsonException)
                            {
                            }
                        }

                        throw new JsonException("Unable to map JSON array object to known array types.");
                    }
                    // The property names of the JSON object are collected once and then compared
                    // against every candidate type.
                    var jsonPropertySet = jsonSerializationHelper.GetJSONProperties(resolvedJsonElement);
                    foreach (var type in knownTypes)
                    {
                        try
                        {
                            // If the type is annotated with [JsonDisallowUnmapped] then we should only allow JSON
                            // objects that exactly match the expected properties.
                            HashSet<string> typeJsonPropertySet;
                            // Marked types need an exact match of the property sets. Other types
                            // only need their required properties to be present, so extra JSON
                            // properties are allowed.
                            if (Attribute.IsDefined(type, typeof(JsonDisallowUnmappedAttribute)))
                            {
                                typeJsonPropertySet =
                                    jsonSerializationHelper.GetTypeJSONProperties(type, options);
                                if (!jsonPropertySet.SetEquals(typeJsonPropertySet))
                                    continue;
                            }
                            // Otherwise, we only need to check that all [JsonRequired]-annotated properties
                            // are present in the JSON object.
                            else
                            {
                                typeJsonPropertySet =
                                    jsonSerializationHelper.GetRequiredProperties(type, options);
                                if (!typeJsonPropertySet.IsSubsetOf(jsonPropertySet))
                                    continue;
                            }

                            // The same options are passed on, so nested untyped values go through
                            // this converter again if it is registered in them.
                            var obj = JsonSerializer.Deserialize(resolvedJsonElement.GetRawText(),
                                type, options);
                            if (obj != null)
                                return obj;
                        }
                        catch (JsonException)
                        {
                        }
                    }

                    throw new JsonException("Unable to map JSON object to known types.");
                }
            }
        }

        public override void Write(Utf8JsonWriter writer, object? value, JsonSerializerOptions options)
        {
            // The runtime type is used so that members of derived types get written. A null value
            // is written with typeof(object).
            JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object), options);
        }
    }
}
