/*
 * Two-valued source state, where Off is the enum's default zero value.
 */
namespace Cybevel.Hardware.Devices.Source
{
    public enum ESourceState
    {
        Off,
        On
    }
}
