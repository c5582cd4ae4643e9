/*
 * Attenuator module kind returned by IAttenuatorModule.Type; Unknown is zero.
 */
namespace Cybevel.Hardware.Devices.Modular.Modules.Attenuation;

public enum EAttenuatorModuleType
{
    Unknown = 0,
    MEMS = 1,
    Optomechanical = 2,
}
