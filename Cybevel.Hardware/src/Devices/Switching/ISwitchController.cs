/*
 * Defines a device that owns a list of switches and reads or sets their channels asynchronously,
 * one switch at a time by index or many together.
 */
using Hardware.Generators.Attributes;

using Cybevel.Hardware.Devices.General;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Switching
{
    [GenerateSyncMethods]
    public partial interface ISwitchController : IDevice
    {
        List<DeviceSwitch> Switches { get; }

        #region Async
        Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default);

        Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes switch/channel pairs so that several switches are changed through one call instead
        /// of one ChangeSwitchChannelAsync call for each switch.
        /// </summary>
        Task ChangeMultipleSwitchesChannelsAsync(
            IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels,
            CancellationToken cancellationToken = default);
        #endregion
    }
}
