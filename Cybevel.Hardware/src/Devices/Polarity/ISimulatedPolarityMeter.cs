using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Simulated PTM whose mapping results come from ConfigureMapping, with failures injected at
	/// the rate set by ConfigureFailureChance.
	/// </summary>
	internal interface ISimulatedPolarityMeter : IPTM
	{
		/// <summary>
		/// Gets the simulated polarity mapping.
		/// </summary>
		IReadOnlyList<int?> PolarityMapping { get; }

		/// <summary>
		/// Gets the random failure chance
		/// </summary>
		int FailureChance { get; }

		/// <summary>
		/// Configures the simulated polarity mapping.
		/// </summary>
		/// <param name="mapping">The mapping.</param>
		void ConfigureMapping(IEnumerable<int?> mapping);

		/// <summary>
		/// Configures the random failure chance.
		/// </summary>
		/// <param name="failureChance">The failure chance.</param>
		void ConfigureFailureChance(int failureChance);
	}
}
