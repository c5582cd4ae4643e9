/*
 * Power meter module kind returned by IOPMModule.Type; Unknown is zero.
 */
namespace Cybevel.Hardware.Devices.Modular.Modules.Power;

public enum EPowerMeterModuleType
{
    Unknown = 0,
    IPD = 1,
    OPM = 2,
}
