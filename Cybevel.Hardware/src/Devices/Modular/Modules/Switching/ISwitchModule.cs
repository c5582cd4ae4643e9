using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Switching
{
    /// <summary>
    /// Interface for switch modules.
    /// </summary>
    [GenerateSyncMethods]
    public interface ISwitchModule : IModule, IFiberDevice
    {
        /// <summary>
        /// Switch type reported by the module; this interface gives no way to change it.
        /// </summary>
        ESwitchModuleType Type { get; }
        /// <summary>
        /// Number of commons the module offers. ChangeCommon selects one of these, and GetCommon
        /// reports which one is currently selected.
        /// </summary>
        int NumberOfCommons { get; }
        /// <summary>
        /// Number of channels the module offers. ChangeChannel selects one of these, and GetChannel
        /// reports which one is currently selected.
        /// </summary>
        int NumberOfChannels { get; }

        /// <summary>
        /// Gets the current channel.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The channel.</returns>
        Task<int> GetChannelAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Changes the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ChangeChannelAsync(int channel, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the current common.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The common.</returns>
        Task<int> GetCommonAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Changes the common.
        /// </summary>
        /// <param name="common">The common.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ChangeCommonAsync(int common, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the current channel.
        /// </summary>
        /// <returns>The channel.</returns>
        int GetChannel();

        /// <summary>
        /// Changes the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        void ChangeChannel(int channel);

        /// <summary>
        /// Gets the current common.
        /// </summary>
        /// <returns>The common.</returns>
        int GetCommon();

        /// <summary>
        /// Changes the common.
        /// </summary>
        /// <param name="common">The common.</param>
        void ChangeCommon(int common);
    }
}
