namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// The Polarization Extinction Ratio acquisition mode.
	/// </summary>
	public enum EPERMode
	{
		/// <summary>
		/// The Fast acquisition mode.
		/// </summary>
		Fast,

		/// <summary>
		/// The Standard acquisition mode.
		/// </summary>
		Standard
	}
}
