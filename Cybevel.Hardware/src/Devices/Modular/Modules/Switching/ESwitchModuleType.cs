/*
 * Switch module kind; Unknown is zero and Relay is 3.
 */
namespace Cybevel.Hardware.Devices.Modular.Modules.Switching;

public enum ESwitchModuleType
{
    Unknown = 0,
    MEMS = 1,
    Optomechnical = 2,
    Relay = 3,
}
