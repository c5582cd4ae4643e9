namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// The camera mode.
	/// </summary>
	public enum ECameraMode
	{
		/// <summary>
		/// Loss compensation mode.
		/// </summary>
		LossCompensation,

		/// <summary>
		/// Custom mode.
		/// </summary>
		Custom
	}
}
