namespace Cybevel.Hardware.Devices.Polarization.PEM
{
    /// <summary>
    /// The power extrema reading.
    /// </summary>
    public class PowerExtremaReading
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerExtremaReading"/> class.
        /// </summary>
        /// <param name="minimumPower">Minimum power in Power Extrema reading.</param>
        /// <param name="maximumPower">Maximum power in Power Extrema reading.</param>
        public PowerExtremaReading(double minimumPower, double maximumPower)
        {
            // ReadPowerExtremaAsync only builds this after checking that minimum does not exceed
            // maximum; this constructor itself does not enforce that order.
            MinimumPower = minimumPower;
            MaximumPower = maximumPower;
        }

        /// <summary>
        /// Gets Minimum power in Power Extrema reading.
        /// </summary>
        public double MinimumPower { get; private set; }

        /// <summary>
        /// Gets Maximum power in Power Extrema reading.
        /// </summary>
        public double MaximumPower { get; private set; }
    }
}
