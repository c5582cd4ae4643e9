namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Loss compensation configuration for RDP.
	/// </summary>
	public enum ELossCompensationConfiguration
	{
		/// <summary>
		/// The RLM.
		/// </summary>
		RLM,

		/// <summary>
		/// The PTM.
		/// </summary>
		PTM
	}
}
