/*
 * Maps the auto gain range mode state to and from a "0"/"1" text flag, through the shared
 * enum-converter interface.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Power;

namespace Cybevel.Hardware.Converters
{
    internal class AutoGainRangeModeStateConverter : IEnumConverter<EAutoGainRangeModeState>
    {
        public EAutoGainRangeModeState ToEnum(string value)
        {
            // Matching is exact and case-sensitive, so anything but "0" or "1", such as "on", " 1"
            // or null, throws ArgumentException.
            switch (value)
            {
                case "0":
                    return EAutoGainRangeModeState.Off;
                case "1":
                    return EAutoGainRangeModeState.On;
                default:
                    throw new ArgumentException("Value has no matching auto gain range mode state.");
            }
        }

        public string ToString(EAutoGainRangeModeState value)
        {
            switch (value)
            {
                case EAutoGainRangeModeState.Off:
                    return "0";
                case EAutoGainRangeModeState.On:
                    return "1";
                // Reached only by values outside the two named members, such as an integer cast to
                // the enum.
                default:
                    throw new NotImplementedException("Support for the specified auto gain range mode state has not been implemented.");
            }
        }
    }
}
