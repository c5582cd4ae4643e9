using Hardware.Generators.Attributes;

using Cybevel.Hardware.Devices.General;

using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Source
{
    /// <summary>
    /// Laser source that can have several lasers and several outputs, with one laser active at a
    /// time.
    /// </summary>
    [GenerateSyncMethods]
    public partial interface ILaserSource :
        IWavelengthDevice
    {
        /// <summary>
        /// Valid output indices run from 0 to NumberOfOutputs - 1.
        /// </summary>
        int NumberOfOutputs { get; }

        /// <summary>
        /// When false, TurnOffLaserAsync should not be called for this device.
        /// </summary>
        bool SupportsTurningOffLaser { get; }

        #region Getters

        /// <summary>
        /// Returns the wavelength of the laser that is currently on.
        /// </summary>
        Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default);

        #endregion

        #region Setters

        /// <summary>
        /// Proceeds to turn off the active laser, if any, and then turns on the laser chosen by the user.
        /// </summary>
        /// <param name="wavelength">The wavelength of the target laser.</param>
        /// <param name="cancellationToken">Cancellation token for this async operation.</param>
        /// <returns>The task execution result.</returns>
        Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default);

        /// <summary>
        /// Turns off the active laser; check SupportsTurningOffLaser before calling.
        /// </summary>
        Task TurnOffLaserAsync(CancellationToken cancellationToken = default);

        #endregion

        #region Output

        /// <summary>
        /// Retrieves the current output channel.
        /// </summary>
        /// <returns>The task execution result.</returns>
        Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Changes the output channel to the one chosen by the user.
        /// Calls hardware only once and is much faster than multiple calls into <see cref="TurnOnLaserAsync(int, CancellationToken)"/>.
        /// </summary>
        /// <param name="output">
        /// The index of the output to turn on.<br/>
        /// Starts at 0 and ends at <b>NumberOfOutputs - 1</b>.
        /// </param>
        /// <param name="cancellationToken">Cancellation token for this async operation.</param>
        /// <returns>The task execution result.</returns>
        Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default);

        #endregion

    }

    /// <summary>
    /// Laser source that also reports its internal monitor power and its factory power values.
    /// </summary>
    [GenerateSyncMethods]
    public partial interface ILaserSourceWithMonitor : ILaserSource
    {
        /// <summary>
        /// Monitor power is read separately for each wavelength.
        /// </summary>
        Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default);

        /// <summary>
        /// Factory power is kept for each pair of output and wavelength.
        /// </summary>
        Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Simulation only; the monitor readings stay inside the range set with ConfigureMonitorPower.
    /// </summary>
    internal interface ISimulatedLaserSourceWithMonitor : 
        ILaserSourceWithMonitor
    {
        /// <summary>
        /// Sets the lower and upper limits used for simulated monitor power.
        /// </summary>
        void ConfigureMonitorPower(double monitorPowerMin, double monitorPowerMax);

        double MonitorPowerMin { get; }

        double MonitorPowerMax { get; }
    }
}
