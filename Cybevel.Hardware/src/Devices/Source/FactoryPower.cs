/*
 * Holds one record pairing an output and wavelength with detector and monitor power values.
 */
namespace Cybevel.Hardware.Devices.Source
{
	internal class FactoryPower
	{
		public FactoryPower(int output, int wavelength, double detectorPower, double monitorPower)
		{
			Output = output;
			Wavelength = wavelength;
			DetectorPower = detectorPower;
			MonitorPower = monitorPower;
		}

		/// <summary>
		/// Private setters leave the constructor as the only place these values are set.
		/// </summary>
		public int Output { get; private set; }

		public int Wavelength { get; private set; }
		public double DetectorPower { get; private set; }

		public double MonitorPower { get; private set; }
	}
}
