/*
 * Holds a pair of power values, one for a detector and one for a monitor, fixed once constructed
 * since both setters are private.
 */
namespace Cybevel.Hardware.Devices.Source
{
    public class FactoryPowerReading
    {
        public FactoryPowerReading(double detectorPower, double monitorPower)
        {
            this.DetectorPower = detectorPower;
            this.MonitorPower = monitorPower;
        }
        
        public double DetectorPower { get; private set; }
        public double MonitorPower { get; private set; }
    }
}
