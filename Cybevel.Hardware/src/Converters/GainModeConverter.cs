/*
 * Converts the gain mode between enum members and the lowercase text "low" and "normal", keeping
 * the lowercase form when writing.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.ReturnLoss;

namespace Cybevel.Hardware.Converters
{
    internal class GainModeConverter : IEnumConverter<EGainMode>
    {
        public EGainMode ToEnum(string value)
        {
            // Comparison is case-sensitive, so "Low" or "NORMAL" throws ArgumentException instead
            // of mapping to a mode.
            switch (value)
            {
                case "low":
                    return EGainMode.Low;
                case "normal":
                    return EGainMode.Normal;
                default:
                    throw new ArgumentException("Value has no matching gain mode.");
            }
        }

        public string ToString(EGainMode value)
        {
            switch (value)
            {
                case EGainMode.Low:
                    return "low";
                case EGainMode.Normal:
                    return "normal";
                // Any enum value besides Low and Normal throws NotImplementedException.
                default:
                    throw new NotImplementedException("Support for the specified gain mode has not been implemented.");
            }
        }
    }
}
