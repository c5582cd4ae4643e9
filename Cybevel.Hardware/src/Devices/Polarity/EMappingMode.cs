namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// The mapping mode.
	/// </summary>
	public enum EMappingMode
	{
		/// <summary>
		/// MPO polarity mapping mode. Supports Constant Input Power mapping only.
		/// </summary>
		MPO,

		/// <summary>
		/// Duplex polarity mapping mode. Supports Constant Input Power mapping only.
		/// </summary>
		Duplex
	}
}
