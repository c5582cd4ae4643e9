/*
 * Reads and writes the beam block state as "0" for Off and "1" for On, giving a lossless round
 * trip for both members.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Attenuation;

namespace Cybevel.Hardware.Converters
{
    internal class BeamBlockStateConverter : IEnumConverter<EBeamBlockState>
    {
        public EBeamBlockState ToEnum(string value)
        {
            switch (value)
            {
                case "0":
                    return EBeamBlockState.Off;
                case "1":
                    return EBeamBlockState.On;
                // Input that is not exactly "0" or "1" has no fallback state and throws
                // ArgumentException.
                default:
                    throw new ArgumentException("Value has no matching beam block state.");
            }
        }

        public string ToString(EBeamBlockState value)
        {
            switch (value)
            {
                case EBeamBlockState.Off:
                    return "0";
                case EBeamBlockState.On:
                    return "1";
                // Only integers cast to the enum outside Off and On reach this throw.
                default:
                    throw new NotImplementedException("Support for the specified beam block state has not been implemented.");
            }
        }
    }
}
