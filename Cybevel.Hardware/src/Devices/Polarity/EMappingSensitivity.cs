namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// The polarity mapping sensitivity.
	/// </summary>
	public enum EMappingSensitivity
	{
		/// <summary>
		/// Connector. Only applicable on MPO polarity mapping with the 400 series Polarity Mapping Probe.
		/// </summary>
		Connector,

		/// <summary>
		/// BareFiber.
		/// </summary>
		BareFiber
	}
}
