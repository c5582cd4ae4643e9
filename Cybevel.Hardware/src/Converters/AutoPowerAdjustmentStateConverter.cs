/*
 * Converts the auto power adjustment state to and from the text flags "0" (Off) and "1" (On), so
 * ToString output for either member parses back to the same member.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Polarization;

namespace Cybevel.Hardware.Converters
{
    internal class AutoPowerAdjustmentStateConverter : IEnumConverter<EAutoPowerAdjustmentState>
    {
        public EAutoPowerAdjustmentState ToEnum(string value)
        {
            // Any other string, including null or "01", has no match and raises ArgumentException
            // rather than returning a default.
            switch (value)
            {
                case "0":
                    return EAutoPowerAdjustmentState.Off;
                case "1":
                    return EAutoPowerAdjustmentState.On;
                default:
                    throw new ArgumentException("Value has no matching auto power adjustment state.");
            }
        }

        public string ToString(EAutoPowerAdjustmentState value)
        {
            switch (value)
            {
                case EAutoPowerAdjustmentState.Off:
                    return "0";
                case EAutoPowerAdjustmentState.On:
                    return "1";
                // Unnamed enum values throw NotImplementedException here instead of producing
                // text.
                default:
                    throw new NotImplementedException("Support for the specified auto power adjustment state has not been implemented.");
            }
        }
    }
}
