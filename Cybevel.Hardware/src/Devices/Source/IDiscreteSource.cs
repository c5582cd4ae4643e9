using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Source
{
    /// <summary>
    /// A source that has a single fixed laser, identified by its wavelength.
    /// </summary>
    public interface IDiscreteSource : ISource
    {
        /// <summary>
        /// This wavelength value effectively acts as an ID for discrete laser source somewhere in the project
        /// </summary>
        int Wavelength { get; }
    }

}
