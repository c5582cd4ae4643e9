namespace Cybevel.Hardware.Devices.ReturnLoss
{
	/// <summary>
	/// The model of the CYBEVEL return loss meter.
	/// </summary>
	public enum ERLMModel
	{
		/// <summary>
		/// The RLM100.
		/// </summary>
		RLM100,

		/// <summary>
		/// The RLM110.
		/// </summary>
		RLM110
	}
}
