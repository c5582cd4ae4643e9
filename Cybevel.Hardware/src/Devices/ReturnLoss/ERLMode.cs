namespace Cybevel.Hardware.Devices.ReturnLoss
{
	/// <summary>
	/// The return loss meter measurement mode.
	/// </summary>
	public enum ERLMode
	{
		/// <summary>
		/// The Fast acquisition mode.
		/// </summary>
		Fast,

		/// <summary>
		/// The Standard acquisition mode.
		/// </summary>
		Standard,

		/// <summary>
		/// The Maximum Resolution mode.
		/// </summary>
		MaximumResolution,

		/// <summary>
		/// The Unknown Acquisition mode.
		/// </summary>
		Unknown
	}
}
