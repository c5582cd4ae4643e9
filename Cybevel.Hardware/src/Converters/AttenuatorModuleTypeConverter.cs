/*
 * Translates between attenuator module type enum values and their text codes, in both directions,
 * through the shared enum-converter interface. Parsing never throws: any code other than the two
 * known ones, including null, falls back to Unknown.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Modular.Modules.Attenuation;

namespace Cybevel.Hardware.Converters
{
    internal class AttenuatorModuleTypeConverter : IEnumConverter<EAttenuatorModuleType>
    {
        public EAttenuatorModuleType ToEnum(string value)
        {
            switch (value)
            {
                case "MEMS":
                    return EAttenuatorModuleType.MEMS;
                case "OPTa":
                    return EAttenuatorModuleType.Optomechanical;
                default:
                    return EAttenuatorModuleType.Unknown;
            }
        }

        public string ToString(EAttenuatorModuleType value)
        {
            switch (value)
            {
                case EAttenuatorModuleType.MEMS:
                    return "MEMS";
                case EAttenuatorModuleType.Optomechanical:
                    return "OPTa";
                // Unknown is written as "ATT", which ToEnum does not list, yet it still reads back
                // as Unknown through the default branch.
                case EAttenuatorModuleType.Unknown:
                    return "ATT";
                default:
                    throw new NotSupportedException($"Unsupported Attenuator Module Type. Value: {value}");
            }
        }
    }
}
