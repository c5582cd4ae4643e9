/*
 * Common base for modules and sub-modules; its only member is Index.
 */
namespace Cybevel.Hardware.Devices.Modular.Modules;

public interface IModule
{
    int Index { get; }
}
