namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Auto gain range mode of detectors.
	/// </summary>
	public enum EAutoGainRangeModeState
	{
		/// <summary>
		/// Off.
		/// </summary>
		Off,

		/// <summary>
		/// On.
		/// </summary>
		On
	}
}
