using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.InsertionLoss;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Optional extension for optical power meters that support persisting insertion-loss references.
	/// </summary>
	[GenerateSyncMethods]
	public interface IPowerMeterWithReferencePersistence : IPowerMeter
	{
		/// <summary>
		/// Gets a value indicating whether refreshing <see cref="IInsertionLossMeter.MaxPower"/>
		/// requires persisting insertion-loss references afterwards.
		/// </summary>
		bool RequiresILReferenceSave { get; }

		/// <summary>
		/// Persists insertion-loss references.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SaveILReferencesAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Persists insertion-loss references.
		/// </summary>
		void SaveILReferences();
	}
}
