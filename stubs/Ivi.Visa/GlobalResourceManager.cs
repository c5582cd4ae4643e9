// Ivi.Visa replacement: the resource manager, answering from the stand-in USB instruments
// (stubs/Instruments) instead of a VISA driver.
using System.Text.RegularExpressions;
using Cybevel.Stubs.Instruments;

namespace Ivi.Visa;

/// <summary>
/// Finds and opens VISA resources. The resources are the USB stand-in instruments of
/// <see cref="StandInInstruments.Current"/>.
/// </summary>
public static class GlobalResourceManager
{
    /// <summary>
    /// Version of this VISA implementation; reading it is the "is VISA installed" probe. Throws
    /// <see cref="DllNotFoundException"/>, as a missing VISA library would, when the instrument
    /// data file sets <c>"visaInstalled": false</c> (<see cref="StandInInstruments.VisaInstalled"/>).
    /// </summary>
    public static Version ImplementationVersion => StandInInstruments.VisaInstalled
        ? typeof(GlobalResourceManager).Assembly.GetName().Version ?? new Version(1, 0)
        : throw new DllNotFoundException("Unable to load the VISA library: no VISA implementation is installed.");

    /// <summary>
    /// Lists the resource names that match a VISA pattern, ignoring case: <c>?</c> matches one
    /// character, <c>*</c> any run of characters (e.g. <c>USB?*INSTR</c>).
    /// </summary>
    public static IEnumerable<string> Find(string pattern)
    {
        var regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\?", ".").Replace(@"\*", ".*") + "$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return StandInInstruments.Current
            .Select(instrument => instrument.Definition.UsbResource)
            .Where(name => name != null && regex.IsMatch(name))
            .Select(name => name!)
            .ToList();
    }

    /// <summary>Opens a session to a resource; throws <see cref="VisaException"/> if there is no such resource.</summary>
    public static IVisaSession Open(string resourceName)
    {
        var instrument = StandInInstruments.Current.FirstOrDefault(candidate =>
            string.Equals(candidate.Definition.UsbResource, resourceName, StringComparison.OrdinalIgnoreCase));
        if (instrument == null)
            throw new VisaException($"Resource not found: {resourceName}");
        return new MessageBasedSession(instrument);
    }
}
