namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Standard reasons a system-level RDSP mapping hardware-requirements check can fail.
	/// </summary>
	public enum ERDSPSystemHardwareRequirementsFailureReason
	{
		/// <summary>
		/// The failure reason was not specified.
		/// </summary>
		Unspecified,

		/// <summary>
		/// At least one connected camera has no corresponding RDSP detector
		/// (RDSP count &lt; camera count).
		/// </summary>
		CamerasMissingRDSPDetectors
	}
}
