/*
 * Fiber types; the default value, zero, is Unknown.
 */
namespace Cybevel.Hardware.Devices.General;

public enum EFiberType
{
    Unknown = 0,
    SingleMode = 1,
    Multimode = 2,
    Panda = 3,
    BowTie = 4,
    Flex = 5,
}
