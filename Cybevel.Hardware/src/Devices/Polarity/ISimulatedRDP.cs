using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Simulated RDP that holds several mappings as a nested list, set through ConfigureMappings.
	/// </summary>
	internal interface ISimulatedRDP : IRDP, ISimulatedPolarityMeter, IInternalRDP
	{
		/// <summary>
		/// Gets the simulated polarity mappings.
		/// </summary>
		IReadOnlyList<IReadOnlyList<int?>> PolarityMappings { get; }

		/// <summary>
		/// Configures the simulated polarity mappings.
		/// </summary>
		/// <param name="mappings">The mappings.</param>
		void ConfigureMappings(IEnumerable<IEnumerable<int?>> mappings);
	}
}
