/*
 * Implemented by the IBRM device and by the attenuator and source modules, which report their
 * fiber information.
 */
namespace Cybevel.Hardware.Devices.General;

public interface IFiberDevice
{
    FiberInformation Fiber { get; }
}
