/*
 * Tests the two JSON converters: JSONDoubleConverter writes doubles as invariant-culture strings
 * and reads numbers or strings, and JSONObjectConverter maps untyped JSON to primitives or to
 * caller-listed known types. The nested classes exercise the attribute rules the object converter
 * checks. Each test builds fresh options, so tests share no state.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Cybevel.Core.Attributes;
using Cybevel.Core.Converters;
using JsonRequired = Cybevel.Core.Attributes.JsonRequiredAttribute;

namespace Cybevel.Core.Tests;

public class JsonTests
{
    public class Setting { public double Value { get; set; } }

    /// <summary>
    /// With [JsonDisallowUnmapped], an object with any property besides Nm is expected not to
    /// become a Wavelength.
    /// </summary>
    [JsonDisallowUnmapped] public class Wavelength { public double Nm { get; set; } }

    /// <summary>
    /// Detector is a required int, so an object without it, or with a string Detector, is expected
    /// not to become a Reading.
    /// </summary>
    public class Reading { [JsonRequired] public int Detector { get; set; } public double Power { get; set; } }

    public class Label { [JsonRequired] public string Detector { get; set; } = ""; }

    [JsonDisallowUnmapped]
    public class Probe { [JsonPropertyName("wl")] public double Wavelength { get; set; } public double SampleRate { get; set; } }

    private static JsonSerializerOptions DoubleOptions() => new() { Converters = { new JSONDoubleConverter() } };

    /// <summary>
    /// The double converter is registered too, so numbers inside known types may arrive as strings,
    /// e.g. "Power":"-3.5".
    /// </summary>
    private static JsonSerializerOptions ObjectOptions(List<Type> knownTypes, List<Type>? knownArrayTypes = null,
        JsonNamingPolicy? namingPolicy = null) => new()
    {
        PropertyNamingPolicy = namingPolicy,
        Converters = { new JSONDoubleConverter(), new JSONObjectConverter(knownTypes, knownArrayTypes ?? new List<Type>()) },
    };

    [Fact]
    public void DoubleConverter_ReadsNumberOrString_WritesString()
    {
        var options = DoubleOptions();

        Assert.Equal(1.5, JsonSerializer.Deserialize<Setting>("{\"Value\":1.5}", options)!.Value);
        // A string is parsed with its exponent: "-2.5e3" gives -2500.
        Assert.Equal(-2500, JsonSerializer.Deserialize<Setting>("{\"Value\":\"-2.5e3\"}", options)!.Value);
        Assert.Equal("{\"Value\":\"1.5\"}", JsonSerializer.Serialize(new Setting { Value = 1.5 }, options));
    }

    [Theory]
    [InlineData(double.NaN, "NaN")]
    [InlineData(double.NegativeInfinity, "-Infinity")]
    [InlineData(1.0 / 3, "0.3333333333333333")]
    public void DoubleConverter_RoundTripsSpecialAndFullPrecisionValues(double value, string text)
    {
        var options = DoubleOptions();

        // NaN and infinities have no JSON number form, so they are written as strings to round
        // trip; 1/3 checks that all 16 digits survive.
        string json = JsonSerializer.Serialize(new Setting { Value = value }, options);

        Assert.Equal($"{{\"Value\":\"{text}\"}}", json);
        Assert.Equal(value, JsonSerializer.Deserialize<Setting>(json, options)!.Value);
    }

    [Fact]
    public void DoubleConverter_RejectsStringThatIsNotANumber()
    {
        var ex = Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Setting>("{\"Value\":\"abc\"}", DoubleOptions()));

        // The parse failure is expected as a JsonException wrapping the FormatException.
        Assert.IsType<FormatException>(ex.InnerException);
    }

    [Fact]
    public void DoubleConverter_IgnoresCurrentCulture()
    {
        var previous = CultureInfo.CurrentCulture;
        // de-DE uses a comma as decimal separator, so a culture-bound converter would write "0,25"
        // and misread "0.25".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var options = DoubleOptions();
            Assert.Equal("{\"Value\":\"0.25\"}", JsonSerializer.Serialize(new Setting { Value = 0.25 }, options));
            Assert.Equal(0.25, JsonSerializer.Deserialize<Setting>("{\"Value\":\"0.25\"}", options)!.Value);
            // A thousands separator is not part of the strict invariant form.
            Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Setting>("{\"Value\":\"1,000\"}", options));
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public void ObjectConverter_MapsValuesAndObjectsToKnownTypes_AndRoundTrips()
    {
        var options = ObjectOptions(new List<Type> { typeof(Wavelength), typeof(Reading) }, new List<Type> { typeof(List<Reading>) });
        // One element per mapping: bool, Int32, numeric string read as double, plain string, null,
        // Wavelength, Reading (its extra property ignored, as Reading allows unmapped ones) and
        // List<Reading>.
        const string json = "[true,3,\"1.5\",\"OPM\",null,{\"Nm\":1310},{\"Detector\":2,\"Power\":\"-3.5\",\"Extra\":1},[{\"Detector\":1}]]";

        var items = JsonSerializer.Deserialize<List<object?>>(json, options)!;

        Assert.Equal(true, items[0]);
        Assert.Equal(3, items[1]);
        Assert.Equal(1.5, items[2]);
        Assert.Equal("OPM", items[3]);
        Assert.Null(items[4]);
        Assert.Equal(1310, Assert.IsType<Wavelength>(items[5]).Nm);
        var reading = Assert.IsType<Reading>(items[6]);
        Assert.Equal((2, -3.5), (reading.Detector, reading.Power));
        Assert.Equal(1, Assert.Single(Assert.IsType<List<Reading>>(items[7])).Detector);

        string written = JsonSerializer.Serialize(items, options);
        // Compares two writes rather than write and input, because the written form differs from
        // the input: doubles are written as strings.
        Assert.Equal(written, JsonSerializer.Serialize(JsonSerializer.Deserialize<List<object?>>(written, options), options));
    }

    [Theory]
    [InlineData("{\"Nm\":1310,\"Gain\":2}")] // [JsonDisallowUnmapped] type needs the exact property set
    [InlineData("{\"Power\":\"1\"}")]         // [JsonRequired] property missing
    public void ObjectConverter_SkipsTypesWhosePropertyRulesFail(string json)
    {
        // The dictionary is listed last as a catch-all, so getting it shows the earlier types were
        // rejected.
        var options = ObjectOptions(new List<Type> { typeof(Wavelength), typeof(Reading), typeof(Dictionary<string, object?>) });

        Assert.IsType<Dictionary<string, object?>>(JsonSerializer.Deserialize<object>(json, options));
    }

    [Fact]
    public void ObjectConverter_TriesNextTypeWhenDeserializationFails()
    {
        // Reading is tried first and its int Detector cannot take "two", so the converter is
        // expected to move on to Label.
        var options = ObjectOptions(new List<Type> { typeof(Reading), typeof(Label) });

        Assert.Equal("two", Assert.IsType<Label>(JsonSerializer.Deserialize<object>("{\"Detector\":\"two\"}", options)).Detector);
    }

    [Fact]
    public void ObjectConverter_MatchesPropertyNamesByPolicyAndJsonPropertyName()
    {
        var options = ObjectOptions(new List<Type> { typeof(Probe), typeof(Reading) }, namingPolicy: JsonNamingPolicy.CamelCase);

        var probe = Assert.IsType<Probe>(JsonSerializer.Deserialize<object>("{\"wl\":1550,\"sampleRate\":2}", options));
        Assert.Equal((1550, 2), (probe.Wavelength, probe.SampleRate));
        // Probe disallows unmapped properties and so is expected to reject this object, leaving
        // Reading, matched through the camel-case name.
        Assert.Equal(4, Assert.IsType<Reading>(JsonSerializer.Deserialize<object>("{\"detector\":4}", options)).Detector);
    }

    [Theory]
    [InlineData("{\"Other\":1}")]
    [InlineData("[\"CH1\"]")]
    public void ObjectConverter_RejectsObjectOrArrayMatchingNoKnownType(string json)
    {
        var options = ObjectOptions(new List<Type> { typeof(Reading) }, new List<Type> { typeof(List<Reading>) });

        // "Other" is not a Reading property and the required Detector is absent; a string array
        // does not fit List<Reading>.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<object>(json, options));
    }

    [Fact]
    public void ObjectConverter_RejectsNumberThatIsNotInt32()
    {
        var options = ObjectOptions(new List<Type>());

        // A bare non-integer number is expected to throw, so plain numbers are read only as Int32.
        Assert.Throws<NotImplementedException>(() => JsonSerializer.Deserialize<object>("3.5", options));
    }
}
