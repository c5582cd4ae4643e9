/*
 * Describes a simulated source module: a type that defaults to Unknown, and a list of submodule
 * descriptions that stays null unless the list constructor or setter assigns it.
 */
namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

public class SimulatedSourceModuleInformation : IModuleInformation
{
    public SimulatedSourceModuleInformation()
    {
        ModuleType = ESourceModuleType.Unknown;
    }

    public SimulatedSourceModuleInformation(List<ISourceSubModuleInformation> subModules)
        : this()
    {
        SubModules = subModules;
    }

    public ESourceModuleType ModuleType { get; set; }

    public List<ISourceSubModuleInformation> SubModules { get; set; }
}
