/*
 * Source module kind returned by ISourceModule.Type; Unknown is zero.
 */
namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

public enum ESourceModuleType
{
    Unknown = 0,
    LowPower = 1,
    MediumPower = 2,
    HighPower = 3,
    ELSFP = 4,
}
