using Cybevel.Hardware.Devices.InsertionLoss;

namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Simulated power meter that draws random powers from the range set by ConfigurePower, from
	/// PowerMin to PowerMax.
	/// </summary>
	internal interface ISimulatedPowerMeter : IPowerMeter, ISimulatedInsertionLossMeter
	{
		/// <summary>
		/// Gets the power lower bound.
		/// </summary>
		double PowerMin { get; }

		/// <summary>
		/// Gets the power upper bound.
		/// </summary>
		double PowerMax { get; }

		/// <summary>
		/// Configures the random power range.
		/// </summary>
		/// <param name="powerMin">The power lower bound.</param>
		/// <param name="powerMax">The power upper bound.</param>
		void ConfigurePower(double powerMin, double powerMax);
	}
}
