/*
 * Interaction mode read and set through the ICybevelDevice interaction-mode methods.
 */
namespace Cybevel.Hardware.Devices.General;

public enum EInteractionMode
{
    Remote = 0,
    Local = 1,
}
