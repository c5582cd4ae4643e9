namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Optical power meter reading mode.
	/// </summary>
	public enum EReadingMode
	{
		/// <summary>
		/// Power reading.
		/// </summary>
		Power,

		/// <summary>
		/// Power in W reading.
		/// </summary>
		PowerInWatts,

		/// <summary>
		/// IL reading.
		/// </summary>
		IL
	}
}
