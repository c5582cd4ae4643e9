using System;
using System.Globalization;

namespace Cybevel.Core.Converters;

/// <summary>
/// Converts between doubles and their JSON string form: invariant culture, round-trip text, and
/// "NaN", "Infinity" and "-Infinity" for the values JSON numbers cannot hold.
/// </summary>
public class JSONDoubleStringConverter
{
    private const NumberStyles DoubleStyles = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

    /// <summary>
    /// Converts a string to a double.
    /// </summary>
    /// <exception cref="FormatException">The string is null or not a number.</exception>
    public double ConvertStringToDouble(string? value)
    {
        if (!TryConvertStringToDouble(value, out double result))
        {
            throw new FormatException($"\"{value}\" is not a valid double.");
        }
        return result;
    }

    /// <summary>
    /// Converts a double to its round-trip string.
    /// </summary>
    public string ConvertDoubleToString(double value)
    {
        return value.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Tries to convert a string to a double; only a plain number or one of the special values is
    /// accepted.
    /// </summary>
    public bool TryConvertStringToDouble(string? value, out double result)
    {
        switch (value)
        {
            case "NaN":
                result = double.NaN;
                return true;
            case "Infinity":
                result = double.PositiveInfinity;
                return true;
            case "-Infinity":
                result = double.NegativeInfinity;
                return true;
        }
        return double.TryParse(value, DoubleStyles, CultureInfo.InvariantCulture, out result);
    }
}
