namespace Cybevel.Hardware.Devices.ReturnLoss
{
	/// <summary>
	/// Return loss meter length mode.
	/// </summary>
	public enum ELengthMode
	{
		/// <summary>
		/// Less than 100m.
		/// </summary>
		LessThan100m,

		/// <summary>
		/// Less than 500m.
		/// </summary>
		LessThan500m,

		/// <summary>
		/// Less than 1500m.
		/// </summary>
		LessThan1500m,

		/// <summary>
		/// Less than 4km.
		/// </summary>
		LessThan4km
	}
}
