/*
 * Simulates a switch controller on behalf of a parent device by keeping the current channel of
 * each switch in memory. The constructor starts every switch the parent reports at channel 1. The
 * change and get calls check their input through a DeviceExceptionDelegate built on that parent,
 * wait a short delay to stand in for hardware latency, then write or read the map. Every other
 * interface member throws NotSupportedException, so only the channel operations are usable through
 * this class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Switching
{
	[GenerateSyncMethods]
	internal partial class SimulatedSwitchControllerDelegate : ISwitchController
	{
		/// <summary>
		/// Built from the parent device, so the initialization, index and channel-range checks use
		/// the parent's state rather than this class's.
		/// </summary>
		private readonly DeviceExceptionDelegate deviceExceptionDelegate;

		/// <summary>
		/// Keyed by switch Index. The key set is fixed at construction, and a value changes only
		/// after validation and the delay have both finished.
		/// </summary>
		private readonly Dictionary<int, int> switchToCurrentChannelMap;

		public SimulatedSwitchControllerDelegate(ISwitchController parentDevice, ICatalogProvider catalogProvider)
		{
			deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
			switchToCurrentChannelMap = new Dictionary<int, int>();

			foreach (var deviceSwitch in parentDevice.Switches)
			{
				// Add throws if the parent lists two switches with the same Index, so construction
				// fails on duplicates. Switches 0 and 1, for example, give {0:1, 1:1}.
				switchToCurrentChannelMap.Add(deviceSwitch.Index, 1);
			}
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// The switch list itself lives on the parent device passed to the constructor.
		/// </summary>
		public List<DeviceSwitch> Switches
		{
			get { throw new NotSupportedException("This is not supported for the simulated switch controller delegate."); }
		}

		public string Name
		{
			get { throw new NotSupportedException("This is not supported for the simulated switch controller delegate."); }
		}

		public string SerialNumber
		{
			get { throw new NotSupportedException("This is not supported for the simulated switch controller delegate."); }
		}

		public Version FirmwareVersion
		{
			get { throw new NotSupportedException("This is not supported for the simulated switch controller delegate."); }
		}

		public string Address
		{
			get { throw new NotSupportedException("This is not supported for the simulated switch controller delegate."); }
		}

		public bool IsInitialized
		{
			get { throw new NotSupportedException("This is not supported for the simulated switch controller delegate."); }
		}

		[GenerateSyncMethod]
		public async Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			deviceExceptionDelegate.ThrowExceptionIfNoSwitchAtIndex(switchIndex);
			deviceExceptionDelegate.ThrowExceptionIfSwitchChannelOutOfRange(switchIndex, channel);

			// Validation runs before the delay and the write runs after it. A cancelled token
			// therefore throws from Task.Delay and leaves the stored channel unchanged.
			await Task.Delay(100, cancellationToken);
			switchToCurrentChannelMap[switchIndex] = channel;
		}

		/// <summary>
		/// Checks every index, then every channel, before waiting or writing, so one bad pair
		/// rejects the whole batch and no switch is changed. The sequence is enumerated three
		/// times, so it must yield the same pairs each time.
		/// </summary>
		[GenerateSyncMethod]
		public async Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			foreach (var deviceSwitchAndChannel in deviceSwitchesAndChannels)
			{
				deviceExceptionDelegate.ThrowExceptionIfNoSwitchAtIndex(deviceSwitchAndChannel.DeviceSwitchIndex);
			}

			foreach (var deviceSwitchAndChannel in deviceSwitchesAndChannels)
			{
				deviceExceptionDelegate.ThrowExceptionIfSwitchChannelOutOfRange(deviceSwitchAndChannel.DeviceSwitchIndex, deviceSwitchAndChannel.Channel);
			}

			await Task.Delay(100, cancellationToken);

			// Pairs are applied in order, so [(2,3),(2,5)] leaves switch 2 on channel 5. An empty
			// sequence still waits 100 ms and changes nothing.
			foreach (var deviceSwitchAndChannel in deviceSwitchesAndChannels)
			{
				switchToCurrentChannelMap[deviceSwitchAndChannel.DeviceSwitchIndex] = deviceSwitchAndChannel.Channel;
			}
		}

		[GenerateSyncMethod]
		public async Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			deviceExceptionDelegate.ThrowExceptionIfNoSwitchAtIndex(switchIndex);

			// Reads wait a shorter 10 ms than changes. No channel-range check applies because only
			// an index is given.
			await Task.Delay(10, cancellationToken);
			return switchToCurrentChannelMap[switchIndex];
		}

		[GenerateSyncMethod]
		public Task InitializeAsync()
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		public ETimeout GetTimeout()
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		public void SetTimeout(ETimeout timeout)
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		[GenerateSyncMethod]
		public Task<bool> PingAsync()
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		[GenerateSyncMethod]
		public Task RefreshAsync()
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		[GenerateSyncMethod]
		public Task ResetAsync()
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		[GenerateSyncMethod]
		public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		[GenerateSyncMethod]
		public Task WriteAsync(string command, CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		[GenerateSyncMethod]
		public Task<string> ReadAsync(CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}

		public void Uninitialize()
		{
			throw new NotSupportedException("This is not supported for the simulated switch controller delegate.");
		}
	}
}
