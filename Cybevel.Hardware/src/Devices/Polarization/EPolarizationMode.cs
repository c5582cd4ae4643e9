namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// Polarization mode.
	/// </summary>
	public enum EPolarizationMode
	{
		/// <summary>
		/// Fast mode.
		/// </summary>
		Fast,

		/// <summary>
		/// Standard mode.
		/// </summary>
		Standard
	}
}
