namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// The model of the CYBEVEL polarization and loss meter.
	/// </summary>
	public enum EPLMModel
	{
		/// <summary>
		/// The PLM100.
		/// </summary>
		PLM100
	}
}
