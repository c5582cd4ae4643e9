namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
/// Describes a sub-module (a single source) of a source module.
/// </summary>
public interface ISourceSubModuleInformation
{
}
