/*
 * Model value in the Modular namespace; XCS100 is the only value.
 */
namespace Cybevel.Hardware.Devices.Modular;

public enum EXCSModel
{
    XCS100 = 0,
}
