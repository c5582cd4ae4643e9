namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// The logging status.
	/// </summary>
	public enum ELoggingStatus
	{
		/// <summary>
		/// Complete.
		/// </summary>
		Complete,

		/// <summary>
		/// In progress.
		/// </summary>
		InProgess,

		/// <summary>
		/// Waiting for trigger.
		/// </summary>
		WaitingForTrigger
	}
}
