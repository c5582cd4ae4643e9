namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Optical power meter resolution.
	/// </summary>
	public enum EResolution
	{
		/// <summary>
		/// 1 digit.
		/// </summary>
		OneDigit,

		/// <summary>
		/// 2 digits.
		/// </summary>
		TwoDigits,

		/// <summary>
		/// 3 digits.
		/// </summary>
		ThreeDigits
	}
}
