/*
 * Dark state of a detector, as returned by the dark-state queries.
 */
namespace Cybevel.Hardware.Devices.General;

public enum EDarkState
{
    Incomplete = 0,
    Completed = 1,
}
