using Cybevel.Hardware.Devices.Source;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
/// A single laser of a source module that emits at one fixed wavelength.
/// </summary>
public interface IDiscreteSourceSubModule : ISourceSubModule, IDiscreteSource
{
}
