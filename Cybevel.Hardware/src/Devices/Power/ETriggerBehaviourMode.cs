namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// The trigger behaviour mode.
	/// </summary>
	public enum ETriggerBehaviourMode
	{
		/// <summary>
		/// Ignore.
		/// </summary>
		Ignore,

		/// <summary>
		/// Single measurement.
		/// </summary>
		SingleMeasurement,

		/// <summary>
		/// Free run.
		/// </summary>
		FreeRun
	}
}
