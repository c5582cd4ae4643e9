/*
 * Trigger edge passed to IOPMModule.LogDetector: Rising is 0, Falling is 1.
 */
namespace Cybevel.Hardware.Devices.General;

public enum ETriggerEdge
{
    Rising = 0,
    Falling = 1,
}
