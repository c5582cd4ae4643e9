/*
 * Converts fiber core sizes between enum members and text codes: numeric codes for single sizes,
 * "DUAL" for the combined 50/62.5 member and "Unknown" spelled out.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Converters
{
    internal class CoreSizeConverter : IEnumConverter<ECoreSize>
    {
        public ECoreSize ToEnum(string value)
        {
            switch (value)
            {
                case "9":
                    return ECoreSize.Core_9um;
                case "50":
                    return ECoreSize.Core_50um;
                // Both "62" and "62.5" parse to Core_62_5um, but ToString writes "62.5", so
                // reading "62" and writing it back yields "62.5".
                case "62":
                case "62.5":
                    return ECoreSize.Core_62_5um;
                case "100":
                    return ECoreSize.Core_100um;
                case "DUAL":
                    return ECoreSize.Core_Dual_50um_62_5um;
                case "Unknown":
                    return ECoreSize.Unknown;
                // Unknown is returned only for the literal "Unknown"; other unmatched text such as
                // "62.50" or "9um" throws ArgumentException.
                default:
                    throw new ArgumentException("Value has no matching core size.");
            }
        }

        public string ToString(ECoreSize value)
        {
            switch (value)
            {
                case ECoreSize.Core_9um:
                    return "9";
                case ECoreSize.Core_50um:
                    return "50";
                case ECoreSize.Core_62_5um:
                    return "62.5";
                case ECoreSize.Core_100um:
                    return "100";
                case ECoreSize.Core_Dual_50um_62_5um:
                    return "DUAL";
                case ECoreSize.Unknown:
                    return "Unknown";
                // Integers cast to ECoreSize outside the six handled members throw here.
                default:
                    throw new NotImplementedException("Support for the specified core size has not been implemented.");
            }
        }
    }
}
