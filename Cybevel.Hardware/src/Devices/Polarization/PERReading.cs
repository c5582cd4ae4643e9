/*
 * Holds one reading's IL, PER, angle and maximum power as four doubles set only by the
 * constructor; private setters keep them read-only to callers.
 */
namespace Cybevel.Hardware.Devices.Polarization
{
    public class PERReading
    {
        public PERReading(double il, double per, double angle, double maximumPower)
        {
            IL = il;
            PER = per;
            Angle = angle;
            MaximumPower = maximumPower;
        }

        public double IL { get; private set; }
        public double PER { get; private set; }
        public double Angle { get; private set; }
        public double MaximumPower { get; private set; }
    }
}
