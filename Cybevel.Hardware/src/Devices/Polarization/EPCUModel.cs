namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// Model of the CYBEVEL polarization controller.
	/// </summary>
	public enum EPCUModel
	{
		/// <summary>
		/// The PCU200.
		/// </summary>
		PCU200
	}
}
