namespace Cybevel.Hardware.Devices.Source
{
    /// <summary>
    /// Represents a simulated optical source.
    /// </summary>
    /// <seealso cref="Cybevel.Hardware.Devices.Source.ILaserSource" />
    internal interface ISimulatedLaserSource : ILaserSource
    {
        /// <summary>
        /// Sets the range that MonitorPowerMin and MonitorPowerMax then report.
        /// </summary>
        void ConfigureMonitorPower(double monitorPowerMin, double monitorPowerMax);

        double MonitorPowerMin { get; }

        double MonitorPowerMax { get; }
    }
}
