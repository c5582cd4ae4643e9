/*
 * Builds simulated modules for modular devices and gives each one this factory's catalog provider
 * for localized messages. CreateModule picks a creation method from the runtime type of the module
 * information, while the switch and sub-module methods are called directly. Source modules also
 * receive the factory itself.
 */
using System;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Factories;
using Cybevel.Hardware.Devices.Modular.Modules.Source;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Modular.Modules.Polarization;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Core.Localization;
using Cybevel.Core.Globalization;

namespace Cybevel.Hardware.Devices.General;

internal class SimulatedModuleFactory
{
    /// <summary>
    /// Created once per factory by one of the two constructors and shared by every module it
    /// builds.
    /// </summary>
    private readonly ICatalogProvider catalogProvider;

    #region Constructor

    public SimulatedModuleFactory()
    {
        CatalogProviderFactory catalogProviderFactory = new();
        // Without a culture service, the provider comes from the factory's parameterless method.
        catalogProvider = catalogProviderFactory.CreateCatalogProvider();
    }

    /// <summary>
    /// Constructor for the simulated module factory.
    /// </summary>
    /// <param name="cultureService">The culture service to produce localized exception messages for the simulated devices.</param>
    public SimulatedModuleFactory(ICultureService cultureService)
    {
        CatalogProviderFactory catalogProviderFactory = new();
        catalogProvider = catalogProviderFactory.CreateCatalogProvider(cultureService);
    }
    #endregion

    /// <summary>
    /// Source information is checked first, then polarization controller information, and any other
    /// information type reaches the exception. The polarization controller match uses only the
    /// type; its contents are not passed on.
    /// </summary>
    public IModule CreateModule(IModuleController moduleController, int moduleIndex, IModuleInformation moduleInformation)
    {
        if (moduleInformation is SimulatedSourceModuleInformation information)
            return CreateSimulatedSourceModule(moduleController, moduleIndex, information);
        if (moduleInformation is SimulatedPolarizationControllerModuleInformation)
            return CreateSimulatedPolarizationControllerModule(moduleController, moduleIndex);

        throw new NotImplementedException("Module creating has not been implemented for the input module type.");
    }

    /// <summary>
    /// Creates a simulated swept laser source module.
    /// </summary>
    /// <param name="parentDevice">The source mainframe or modular chassis parent device.</param>
    /// <param name="index">The index for the source module.</param>
    /// <param name="moduleInformation">Information for the simulated module being created.</param>
    public SimulatedSourceModule CreateSimulatedSourceModule(IModuleController parentDevice, int index,
        SimulatedSourceModuleInformation moduleInformation)
    {
        // Passes this factory to the module, together with the module type and the full
        // information object.
        return new SimulatedSourceModule(parentDevice, moduleInformation.ModuleType, index, moduleInformation, catalogProvider, this);
    }

    public SimulatedDiscreteSourceSubModule CreateSimulatedSourceSubModule(IDevice parentDevice, ISourceModule parentModule, int index,
        ISourceSubModuleInformation subModuleInformation, ICatalogProvider catalogProvider)
    {
        // Only discrete source information is handled, and any other sub-module information
        // throws. The wavelength and fiber are taken from that information.
        if (subModuleInformation is DiscreteSourceSubModuleInformation information)
        {
            return new SimulatedDiscreteSourceSubModule(parentDevice, parentModule, index, information.Wavelength, information.Fiber,
                catalogProvider);
        }

        throw new NotImplementedException("The source sub module has not been implemented.");
    }

    public SimulatedPolarizationControllerModule CreateSimulatedPolarizationControllerModule(IDevice parentDevice, int index)
    {
        return new SimulatedPolarizationControllerModule(parentDevice, index, catalogProvider);
    }

    /// <summary>
    /// Channel count is checked before common count, so information with zero of both reports the
    /// channel error. For example, 1 common and 8 channels pass, while 0 channels throws
    /// ArgumentException before any module is built.
    /// </summary>
    internal SimulatedSwitchModule CreateSimulatedSwitchModule(IDevice parentDevice, int index, SimulatedSwitchModuleInformation moduleInformation)
    {
        if (moduleInformation.NumberOfChannels < 1)
            throw new ArgumentException(catalogProvider.CurrentCatalog.GetString(
                "Invalid module channel count. The simulated OSX module must have 1 or more channels. Number of channels: {0}.",
                moduleInformation.NumberOfChannels));

        if (moduleInformation.NumberOfCommons < 1)
            throw new ArgumentException(catalogProvider.CurrentCatalog.GetString(
                "Invalid module common channel count. The simulated OSX module must have 1 or more common channels. Number of common channels: {0}.",
                moduleInformation.NumberOfCommons));

        return new SimulatedSwitchModule(parentDevice, moduleInformation.ModuleType, index, moduleInformation.NumberOfCommons,
            moduleInformation.NumberOfChannels, moduleInformation.Fiber, catalogProvider);
    }
}
