namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// Polarization state.
	/// </summary>
	public enum EPolarizationState
	{
		/// <summary>
		/// Horizontal.
		/// </summary>
		Horizontal,

		/// <summary>
		/// Vertical.
		/// </summary>
		Vertical,

		/// <summary>
		/// Positive 45 degrees
		/// </summary>
		Positive45,

		/// <summary>
		/// Negative 45 degrees
		/// </summary>
		Negative45,

		/// <summary>
		/// Right Hand Circular.
		/// </summary>
		RightHandCircular,

		/// <summary>
		/// Left Hand Circular.
		/// </summary>
		LeftHandCircular,

		/// <summary>
		/// The unknown state.
		/// </summary>
		Unknown
	}
}
