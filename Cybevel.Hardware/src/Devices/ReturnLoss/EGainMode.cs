namespace Cybevel.Hardware.Devices.ReturnLoss
{
	/// <summary>
	/// The gain mode.
	/// </summary>
	public enum EGainMode
	{
		/// <summary>
		/// Low.
		/// </summary>
		Low,

		/// <summary>
		/// Normal.
		/// </summary>
		Normal
	}
}
