namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Standard reasons an RDP creation or hardware-requirement validation operation can fail.
	/// </summary>
	public enum ERDPRequirementFailureReason
	{
		/// <summary>
		/// The failure reason was not specified.
		/// </summary>
		Unspecified,

		/// <summary>
		/// The currently required wavelength is not powered by the source RLM or PM.
		/// </summary>
		MissingRequiredWavelength,

		/// <summary>
		/// The device does not have enough input detectors to map the requested number of channels.
		/// </summary>
		InsufficientChannels,

		/// <summary>
		/// More than one camera was found and a specific camera must be used.
		/// </summary>
		MultipleCamerasNotSupported,

		/// <summary>
		/// The number of associated cameras does not match the number of RDSP detector receptacles.
		/// Obsolete: this reason is retained for ABI compatibility and is no longer returned by RDPFactory.
		/// Use RDSPCameraValidator to check association with the currently discovered RDSP detectors.
		/// </summary>
		[System.Obsolete("CameraCountMismatchWithRDSPDetectors is no longer produced by RDPFactory. Use RDSPCameraValidator for system-level camera association checks.")]
		CameraCountMismatchWithRDSPDetectors,

		/// <summary>
		/// The number of discovered RDSP detectors is smaller than the number of connected cameras to be used for RDP configuration.
		/// </summary>
		RDSPDetectorsMissingCameras
	}
}
