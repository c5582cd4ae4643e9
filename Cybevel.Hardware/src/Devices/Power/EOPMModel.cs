namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// The model of the CYBEVEL optical power meter device.
	/// </summary>
	public enum EOPMModel
	{
		/// <summary>
		/// The OPM200.
		/// </summary>
		OPM200
	}
}
