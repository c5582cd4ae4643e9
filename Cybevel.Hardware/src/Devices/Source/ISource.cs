/*
 * Defines a basic fiber source that is only on or off: callers read its state with
 * GetSourceStateAsync and change it with the turn-on and turn-off methods.
 */
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;

using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Source
{
    /// <summary>
    /// Basic source with a single on/off state.
    /// </summary>
    [GenerateSyncMethods]
    public partial interface ISource : 
        IFiberDevice
    {
        /// <summary>
        /// Reports the state as an ESourceState value, not a bool, so callers compare against that
        /// enum.
        /// </summary>
        Task<ESourceState> GetSourceStateAsync(CancellationToken cancellationToken = default);

        Task TurnOnSourceAsync(CancellationToken cancellationToken = default);

        Task TurnOffSourceAsync(CancellationToken cancellationToken = default);
    }
}
