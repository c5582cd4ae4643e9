namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// The PTM model.
	/// </summary>
	public enum EPTMModel
	{
		/// <summary>
		/// The PTM100.
		/// </summary>
		PTM100
	}
}
