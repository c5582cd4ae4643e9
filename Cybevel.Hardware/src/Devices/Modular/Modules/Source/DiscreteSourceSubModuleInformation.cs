/*
 * Plain data carrier for one discrete source submodule's wavelength and fiber, set by the
 * constructor and changeable afterwards through public setters.
 */
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

public class DiscreteSourceSubModuleInformation : ISourceSubModuleInformation
{
    public DiscreteSourceSubModuleInformation(int wavelength, FiberInformation fiber)
    {
        Wavelength = wavelength;
        Fiber = fiber;
    }

    public FiberInformation Fiber { get; set; }

    public int Wavelength { get; set; }
}
