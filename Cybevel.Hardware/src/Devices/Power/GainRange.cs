namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// A gain range of a power meter detector, given by the limits of the power it measures.
	/// </summary>
	public class GainRange
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GainRange"/> class.
		/// </summary>
		/// <param name="lowerLimit">[dBm] The lower limit of the range.</param>
		/// <param name="upperLimit">[dBm] The upper limit of the range.</param>
		public GainRange(int lowerLimit, int upperLimit)
		{
			LowerLimit = lowerLimit;
			UpperLimit = upperLimit;
		}

		/// <summary>
		/// Gets the lower limit of the range in dBm.
		/// </summary>
		public int LowerLimit { get; private set; }

		/// <summary>
		/// Gets the upper limit of the range in dBm.
		/// </summary>
		public int UpperLimit { get; private set; }
	}
}
