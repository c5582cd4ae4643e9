/*
 * Converts fiber types between enum members and their short text names, one code per member, so
 * every handled member round-trips unchanged.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Converters
{
    internal class FiberTypeConverter : IEnumConverter<EFiberType>
    {
        public EFiberType ToEnum(string value)
        {
            // Matching is case-sensitive and exact: "sm" or "Bowtie" does not match and throws
            // ArgumentException, and the hyphen in "Bow-tie" is required.
            switch (value)
            {
                case "SM":
                    return EFiberType.SingleMode;
                case "MM":
                    return EFiberType.Multimode;
                case "Panda":
                    return EFiberType.Panda;
                case "Bow-tie":
                    return EFiberType.BowTie;
                case "Flex":
                    return EFiberType.Flex;
                // Unknown is returned only for the literal text "Unknown", not as a fallback for
                // unmatched input.
                case "Unknown":
                    return EFiberType.Unknown;
                default:
                    throw new ArgumentException("Value has no matching fiber type.");
            }
        }

        public string ToString(EFiberType value)
        {
            switch (value)
            {
                case EFiberType.SingleMode:
                    return "SM";
                case EFiberType.Multimode:
                    return "MM";
                case EFiberType.Panda:
                    return "Panda";
                case EFiberType.BowTie:
                    return "Bow-tie";
                case EFiberType.Flex:
                    return "Flex";
                case EFiberType.Unknown:
                    return "Unknown";
                // Only values outside the six handled members, such as a cast integer, reach this
                // throw.
                default:
                    throw new NotImplementedException("Support for the specified fiber type has not been implemented.");
            }
        }
    }
}
