/*
 * Range status of a reading; InRange is 2, not the zero value.
 */
namespace Cybevel.Hardware.Devices.General;

public enum ERangeStatus
{
    OutOfUpperRange = 0,
    OutOfLowerRange = 1,
    InRange = 2,
    None = 3,
}
