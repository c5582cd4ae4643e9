using System;
using System.Collections.Generic;
using Cybevel.Core.Globalization;
using Cybevel.Hardware.Devices.Backreflection;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Polarity;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Factories;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Devices.Polarization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules.Polarization;
using Cybevel.Hardware.Devices.Modular.Modules.Source;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// A factory class for creating simulated Cybevel devices.
/// </summary>
public class SimulatedDeviceFactory
{
    /// <summary>
    /// Every device this factory creates shares this one catalog provider, so all of them report
    /// errors in the same language.
    /// </summary>
    private readonly ICatalogProvider catalogProvider;
    /// <summary>
    /// OSX devices take this factory to build their switch modules. Because it is created in the
    /// same constructor, modules use the same culture choice as their devices.
    /// </summary>
    private readonly SimulatedModuleFactory moduleFactory;

    /// <summary>
    /// Constructor for the simulated device factory.
    /// </summary>
    public SimulatedDeviceFactory()
    {
        // With no culture service given, the catalog provider picks its own default culture. The
        // paired module factory below is also built without one, so devices and modules stay
        // consistent.
        CatalogProviderFactory catalogProviderFactory = new();
        catalogProvider = catalogProviderFactory.CreateCatalogProvider();
        moduleFactory = new SimulatedModuleFactory();
    }

    /// <summary>
    /// Constructor for the simulated device factory.
    /// </summary>
    /// <param name="cultureService">The culture service to produce localized exception messages for the simulated devices.</param>
    public SimulatedDeviceFactory(ICultureService cultureService)
    {
        CatalogProviderFactory catalogProviderFactory = new();
        // The same culture service goes to both the device catalog and the module factory. Passing
        // it to only one would let module errors appear in a different language from device
        // errors.
        catalogProvider = catalogProviderFactory.CreateCatalogProvider(cultureService);
        moduleFactory = new SimulatedModuleFactory(cultureService);
    }

    /// <summary>
    /// Creates a simulated backreflection measurement device.
    /// </summary>
    /// <param name="serialNumber">The serial number of the simulated device.</param>
    /// <param name="wavelengths">The tunable wavelength range of the simulated device.</param>
    /// <param name="numberOfDetectors">The number of detectors to simulate.</param>
    /// <param name="switchChannelCounts">The number of switching channels on each internal OSX.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    /// <param name="fiberType">The fiber type to simulate.</param>
    /// <param name="coreSize">The core size to simulate.</param>
    public SimulatedBRM CreateSimulatedBRM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors, 
        IEnumerable<int> switchChannelCounts, Version? firmwareVersion = null, EFiberType fiberType = EFiberType.Unknown, 
        ECoreSize coreSize = ECoreSize.Unknown)
    {
        // The catalog provider is added here so callers never need to supply it. Any argument
        // checking is left to the device constructor.
        return new SimulatedBRM(serialNumber, wavelengths, numberOfDetectors, switchChannelCounts,
            catalogProvider, firmwareVersion, fiberType, coreSize);
    }

    /// <summary>
    /// Creates a simulated polarization measurement device.
    /// </summary>
    /// <param name="serialNumber">The serial number of the simulated device.</param>
    /// <param name="wavelengths">The tunable wavelength range of the source.</param>
    /// <param name="numberOfDetectors">The number of detectors to simulate.</param>
    /// <param name="switchChannelCounts">The number of switching channels on each internal OSX.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    /// <param name="fiberType">The fiber type to simulate.</param>
    /// <param name="coreSize">The core size to simulate.</param>
    public SimulatedPLM CreateSimulatedPLM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors,
        IEnumerable<int> switchChannelCounts, Version? firmwareVersion = null, EFiberType fiberType = EFiberType.Unknown, 
        ECoreSize coreSize = ECoreSize.Unknown)
    {
        return new SimulatedPLM(serialNumber, wavelengths, numberOfDetectors, switchChannelCounts, catalogProvider, firmwareVersion,
            fiberType, coreSize);
    }

    /// <summary>
    /// Creates a simulated return loss measurement device.
    /// </summary>
    /// <param name="serialNumber">The serial number of the simulated device.</param>
    /// <param name="wavelengths">The tunable wavelength range of the source.</param>
    /// <param name="numberOfDetectors">The number of detectors to simulate.</param>
    /// <param name="switchChannelCounts">The number of switching channels on each internal OSX.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    /// <param name="fiberType">The fiber type to simulate.</param>
    /// <param name="coreSize">The core size to simulate.</param>
    /// <param name="model">The ERL model to simulate.</param>
    public SimulatedRLM CreateSimulatedRLM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors,
        IEnumerable<int> switchChannelCounts, Version? firmwareVersion = null, EFiberType fiberType = EFiberType.Unknown, 
        ECoreSize coreSize = ECoreSize.Unknown, ERLMModel model = ERLMModel.RLM100)
    {
        // This overload describes switching as channel counts per internal OSX. The overload below
        // describes it as outputs plus external device switches.
        return new SimulatedRLM(serialNumber, wavelengths, numberOfDetectors, switchChannelCounts, catalogProvider, firmwareVersion,
            fiberType, coreSize, model);
    }

    /// <summary>
    /// Creates a simulated return loss measurement device.
    /// </summary>
    /// <param name="serialNumber">The serial number of the simulated device.</param>
    /// <param name="wavelengths">The tunable wavelength range of the source.</param>
    /// <param name="numberOfDetectors">The number of detectors.</param>
    /// <param name="numberOfOutputs">The number of outputs.</param>
    /// <param name="externalDeviceSwitches">Information for the external device switches.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    /// <param name="fiberType">The fiber type to simulate.</param>
    /// <param name="coreSize">The core size to simulate.</param>
    /// <param name="model">The ERL model to simulate.</param>
    public SimulatedRLM CreateSimulatedRLM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors,
        int numberOfOutputs, IEnumerable<SimulatedExternalDeviceSwitchInformation> externalDeviceSwitches, Version? firmwareVersion = null,
        EFiberType fiberType = EFiberType.Unknown, ECoreSize coreSize = ECoreSize.Unknown, ERLMModel model = ERLMModel.RLM100)
    {
        // This overload describes switching as outputs plus external switch descriptions, not as
        // internal OSX channel counts.
        return new SimulatedRLM(serialNumber, wavelengths, numberOfDetectors, numberOfOutputs, externalDeviceSwitches,
            catalogProvider, firmwareVersion, fiberType, coreSize, model);
    }

    /// <summary>
    /// Creates a simulated OSX.
    /// </summary>
    /// <param name="serialNumber">The serial of the simulated device.</param>
    /// <param name="modulesInformation">Information for the modules installed in the simulated device.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    public SimulatedOSX CreateSimulatedOSX(string serialNumber, IEnumerable<SimulatedSwitchModuleInformation> modulesInformation,
        Version? firmwareVersion = null)
    {
        // Only the OSX receives the module factory. It needs it to build one switch module for
        // each entry in modulesInformation.
        return new SimulatedOSX(serialNumber, modulesInformation, catalogProvider, moduleFactory, firmwareVersion);
    }

    /// <summary>
    /// Creates a simulated polarity tuning module.
    /// </summary>
    /// <param name="serialNumber">The serial number of the simulated device.</param>
    /// <param name="numberOfChannels">The number of switching channels on the simulated PTM.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    public SimulatedPTM CreateSimulatedPTM(string serialNumber, int numberOfChannels, Version? firmwareVersion = null)
    {
        return new SimulatedPTM(serialNumber, numberOfChannels, catalogProvider, firmwareVersion);
    }

    /// <summary>
    /// Creates a simulated modular chassis.
    /// </summary>
    /// <param name="serialNumber">The serial of the simulated device.</param>
    /// <param name="modules">Information for the modules installed in the simulated device.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    public SimulatedXCS CreateSimulatedXCS(string serialNumber, IEnumerable<IModuleInformation> modules,
        Version? firmwareVersion = null)
    {
        // The chassis receives module descriptions but no module factory.
        return new SimulatedXCS(serialNumber, catalogProvider, modules, firmwareVersion);
    }

    /// <summary>
    /// Creates a simulated swept laser source.
    /// </summary>
    /// <param name="serialNumber">The serial of the simulated device.</param>
    /// <param name="modules">Information for the modules installed in the simulated device.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    public SimulatedSLS CreateSimulatedSLS(string serialNumber, IEnumerable<SimulatedSourceModuleInformation> modules,
        Version? firmwareVersion = null)
    {
        return new SimulatedSLS(serialNumber, catalogProvider, modules, firmwareVersion);
    }

    /// <summary>
    /// Creates a simulated PEM.
    /// </summary>
    /// <param name="serialNumber">The serial number of the simulated device.</param>
    /// <param name="wavelength">The wavelength in nanometers for the internal optical source.</param>
    /// <param name="numberOfOutputs">The number of enabled outputs.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    public SimulatedPEM CreateSimulatedPEM(string serialNumber, int wavelength, int numberOfOutputs, Version? firmwareVersion = null)
    {
        return new SimulatedPEM(serialNumber, wavelength, numberOfOutputs, catalogProvider, firmwareVersion);
    }

    /// <summary>
    /// Creates a simulated PCU.
    /// </summary>
    /// <param name="serialNumber">The serial number of the simulated device.</param>
    /// <param name="numberOfInputs">The number of enabled inputs.</param>
    /// <param name="firmwareVersion">The firmware version to simulate.</param>
    public SimulatedPCU CreateSimulatedPCU(string serialNumber, int numberOfInputs, Version? firmwareVersion = null)
    {
        return new SimulatedPCU(serialNumber, numberOfInputs, catalogProvider, firmwareVersion);
    }
}
