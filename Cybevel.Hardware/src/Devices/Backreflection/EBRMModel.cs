/*
 * Model value that an IBRM device reports; BRM100 is the only value.
 */
namespace Cybevel.Hardware.Devices.Backreflection;

public enum EBRMModel
{
    BRM100 = 0,
}
