/*
 * Maps the dark state flag between text and enum: "0" means Incomplete and "1" means Completed.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Converters
{
    internal class DarkStateConverter : IEnumConverter<EDarkState>
    {
        public EDarkState ToEnum(string value)
        {
            // Only an exact string match is accepted; values like "2", "true" or null throw
            // ArgumentException, so callers must pass the raw flag text.
            switch (value)
            {
                case "0":
                    return EDarkState.Incomplete;
                case "1":
                    return EDarkState.Completed;
                default:
                    throw new ArgumentException("Value has no matching dark state.");
            }
        }

        public string ToString(EDarkState value)
        {
            switch (value)
            {
                case EDarkState.Incomplete:
                    return "0";
                case EDarkState.Completed:
                    return "1";
                // Raised only for enum values other than Incomplete and Completed.
                default:
                    throw new NotImplementedException("Support for the specified dark state has not been implemented.");
            }
        }
    }
}
