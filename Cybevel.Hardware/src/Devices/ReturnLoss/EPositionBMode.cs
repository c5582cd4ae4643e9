namespace Cybevel.Hardware.Devices.ReturnLoss
{
	/// <summary>
	/// Return loss meter position B mode.
	/// </summary>
	public enum EPositionBMode
	{
		/// <summary>
		/// EOF.
		/// </summary>
		EOF,

		/// <summary>
		/// Zero.
		/// </summary>
		Zero
	}
}
