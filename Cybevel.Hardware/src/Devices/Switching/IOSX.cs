/*
 * Describes an optical switch built from switch modules. It exposes the module list and
 * asynchronous calls that read or change one module's channel or common port, chosen by integer
 * index. A further call sets the same channel on every module at once. The device is typed by the
 * EOSXModel enum.
 */
using Hardware.Generators.Attributes;

using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Switching
{
    public enum EOSXModel
    {
        /// <summary>
        /// Only one model value is defined here.
        /// </summary>
        OSX100
    }

    [GenerateSyncMethods]
    public partial interface IOSX :
        ICybevelDevice,
        IModuleController,
        IDevice<EOSXModel>
    {
        IReadOnlyList<ISwitchModule> Modules { get; }

        #region Async

        /// <summary>
        /// One call that applies a single channel number to all modules.
        /// </summary>
        Task ChangeAllModuleChannelsAsync(int channel, CancellationToken cancellationToken = default);

        Task<int> GetModuleChannelAsync(int moduleIndex, CancellationToken cancellationToken = default);

        Task ChangeModuleChannelAsync(int moduleIndex, int channel, CancellationToken cancellationToken = default);

        Task<int> GetModuleCommonAsync(int moduleIndex, CancellationToken cancellationToken = default);

        Task ChangeModuleCommonAsync(int moduleIndex, int common, CancellationToken cancellationToken = default);

        #endregion
    }
}
