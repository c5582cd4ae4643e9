/*
 * Fiber core sizes; the default value, zero, is Unknown.
 */
namespace Cybevel.Hardware.Devices.General;

public enum ECoreSize
{
    Unknown = 0,
    Core_9um = 1,
    Core_50um = 2,
    Core_62_5um = 3,
    Core_100um = 4,
    Core_Dual_50um_62_5um = 5,
}
