namespace Cybevel.Hardware.Devices.Polarization.PEM
{
    /// <summary>
    /// A polarization extinction ratio reading.
    /// </summary>
    public class PERReading
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PERReading"/> class.
        /// </summary>
        /// <param name="il">Insertion Loss.</param>
        /// <param name="per">Polarization Extinction Ratio.</param>
        /// <param name="angle">Polarization Angle.</param>
        public PERReading(double il, double per, double angle)
        {
            // Values are stored as parsed; any of the three may be NaN when the instrument reports
            // "--" or "nan" for it, so callers must check before comparing.
            IL = il;
            PER = per;
            Angle = angle;
        }

        /// <summary>
        /// Gets Insertion Loss.
        /// </summary>
        public double IL { get; private set; }

        /// <summary>
        /// Gets Polarization Extinction Ratio.
        /// </summary>
        public double PER { get; private set; }

        /// <summary>
        /// Gets Polarization Angle.
        /// </summary>
        public double Angle { get; private set; }
    }
}
