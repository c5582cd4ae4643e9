namespace Cybevel.Hardware.Devices.Polarization
{
    /// <summary>
    /// A power extrema reading includes the minimum and maximum powers from a power sweep. 
    /// </summary>
    /// <remarks>
    /// It is commonly used for a polarization sweeping power meter to describe the 
    /// polarization dependent loss at a particular wavelength.
    /// </remarks>
    public class PowerExtremaReading
    {
        /// <summary>
        /// The constructor does not check that the minimum is at most the maximum, so callers must
        /// pass them in that order.
        /// </summary>
        public PowerExtremaReading(double minimumPower, double maximumPower)
        {
            // Values are stored exactly as given, with no unit conversion or rounding, and cannot
            // change after construction.
            MinimumPower = minimumPower;
            MaximumPower = maximumPower;
        }

        /// <summary>
        /// The minimum power reading from a power sweep. 
        /// </summary>
        public double MinimumPower { get; private set; }

        /// <summary>
        /// The maximum power reading from a power sweep. 
        /// </summary>
        public double MaximumPower { get; private set; }
    }
}
