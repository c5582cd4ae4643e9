namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// The model of the CYBEVEL polarity meter device.
	/// </summary>
	public enum ERDPModel
	{
		/// <summary>
		/// The RDP100.
		/// </summary>
		RDP100
	}
}
