namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// The auto power adjustment state.
	/// </summary>
	public enum EAutoPowerAdjustmentState
	{
		/// <summary>
		/// The off state.
		/// </summary>
		Off,

		/// <summary>
		/// The on state.
		/// </summary>
		On
	}
}
