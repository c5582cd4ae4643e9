using Cybevel.Core.Attributes;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using JsonRequiredAttribute = Cybevel.Core.Attributes.JsonRequiredAttribute;

namespace Cybevel.Core.Utility
{
    /// <summary>
    /// Derives JSON property names from a type's public instance properties and reads property
    /// names from a parsed document, so a caller can compare them.
    /// </summary>
    public class JSONSerializationHelper
    {
        /// <summary>
        /// Returns a <see cref="HashSet{T}"/> of string containing the properties of the json file which are required to be present in order to be valid.
        /// </summary>
        /// <param name="type">The type whom to get the necessary json properties</param>
        /// <param name="options">The json options for serialization</param>
        /// <returns>A <see cref="HashSet{T}"/> of Required Json Properties</returns>
        public HashSet<string> GetRequiredProperties(Type type, JsonSerializerOptions options)
        {
            PropertyInfo[] publicProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            HashSet<string> requiredProperties = new();


            // An explicit JsonPropertyName wins over the naming policy, matching what the
            // serializer writes, so these names can be compared directly with a document's names.
            foreach (PropertyInfo propertyInfo in publicProperties)
            {
                if (Attribute.IsDefined(propertyInfo, typeof(JsonRequiredAttribute)))
                {
                    JsonPropertyNameAttribute jsonPropertyName = propertyInfo.GetCustomAttribute<JsonPropertyNameAttribute>();
                    if (jsonPropertyName != null)
                    {
                        requiredProperties.Add(jsonPropertyName.Name);
                    }
                    else
                    {
                        // With no options or no naming policy the CLR name is used unchanged; for
                        // example a camel-case policy turns "SampleRate" into "sampleRate".
                        string propertyName = options?.PropertyNamingPolicy?.ConvertName(propertyInfo.Name) ?? propertyInfo.Name;
                        requiredProperties.Add(propertyName);
                    }
                }
            }
            return requiredProperties;
        }

        /// <summary>
        /// Returns a <see cref="HashSet{T}"/> of <see cref="string"/> containing the Property Name of the type. If set by the <see cref="JsonPropertyNameAttribute"></see>  the value of the attribute is taken.  
        /// </summary>
        /// <param name="type">The Type of which you want to extract the properties</param>
        /// <param name="options">The JSON serialize options for the converter from JSON <see cref="Type.PropertyInfo"></see> to Json Property Naming Policy</param>
        /// <returns>A <see cref="HashSet{T}"/> of <see cref="string"/> containing the Property Name of the type.</returns>
        public HashSet<string> GetTypeJSONProperties(Type type, JsonSerializerOptions options)
        {
            PropertyInfo[] publicProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            HashSet<string> typesProperties = new ();

            // Unlike GetRequiredProperties this takes every public instance property, required or
            // not; two properties that map to the same name collapse into one set entry.
            foreach (PropertyInfo propertyInfo in publicProperties)
            {
                JsonPropertyNameAttribute jsonPropertyName = propertyInfo.GetCustomAttribute<JsonPropertyNameAttribute>();
                if (jsonPropertyName != null)
                {
                    typesProperties.Add(jsonPropertyName.Name);
                }
                else
                {
                    string propertyName = options?.PropertyNamingPolicy?.ConvertName(propertyInfo.Name) ?? propertyInfo.Name;
                    typesProperties.Add(propertyName);
                }
            }
            return typesProperties;
        }

        /// <summary>
        /// Returns a <see cref="HashSet{T}"/> with <see cref="string"></see> values representing the Property Name found in the JSON document
        /// </summary>
        /// <param name="element">The JSON element as Root element to extract all properties</param>
        /// <returns>A <see cref="HashSet{T}"/> with <see cref="string"></see> values representing the Property Name found in the JSON document</returns>
        public HashSet<string> GetJSONProperties(JsonElement element)
        {
            HashSet<string> jsonProperties = new ();

            // Only the top level is read; nested objects add no names. EnumerateObject throws if
            // the element is not a JSON object, and duplicate keys collapse into one entry.
            foreach(JsonProperty jsonProperty in element.EnumerateObject())
            {
                jsonProperties.Add(jsonProperty.Name);
            }

            return jsonProperties;
        }

        /// <summary>
        /// Lets a custom converter serialize its own type through the default path without calling
        /// itself again; the passed options are left unchanged.
        /// </summary>
        public JsonSerializerOptions CreateSerializerOptionsWithoutConverter(JsonSerializerOptions options, JsonConverter converterToRemove)
        {
            // Copies the options because the copy's Converters list can be changed without
            // affecting the original.
            JsonSerializerOptions optionsClone = new(options);
            optionsClone.Converters.Remove(converterToRemove);
            return optionsClone;
        }
    }
}
