namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// The model of the CYBEVEL RDSP.
	/// </summary>
	public enum ERDSPModel
	{
		/// <summary>
		/// The RDSP100.
		/// </summary>
		RDSP100
	}
}
