/*
 * Timeouts whose numeric value is in milliseconds, so Standard_10s is 10000.
 */
namespace Cybevel.Hardware.Devices.General;

public enum ETimeout
{
    Unknown = 0,
    Initialization_2_5s = 2500,
    Standard_10s = 10000,
    Long_20s = 20000,
    Very_Long_30s = 30000,
}
