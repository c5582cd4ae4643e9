using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Switching
{
    // Delegate for a switch controller that is built into another device type. This is temporary until we've fully abstracted all the switch controller
    // commands out of the TSL type's delegates (this will take a big refactor).
    // Right now, this wraps up the specific SCPI commands specific to the CS123 etc that are also used by switch controllers
    // ISwitchController methods that make no sense from within the perspective of a SwitchController embedded into
    // another instrument should throw a NotSupportedException.
    [GenerateSyncMethods]
    internal partial class SwitchControllerDelegate : ISwitchController
    {
        // Data
        private readonly IConnection connection;
        private readonly ISwitchController parentDevice;               // Parent device (ie, the instrument)

        // converters
        private readonly FiberTypeConverter fiberTypeConverter;
        private readonly CoreSizeConverter coreSizeConverter;
        
        // Other
        private readonly ICatalogProvider catalogProvider;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly int maximumSwitchIndex;              // 2 for Cybevel CS123 and CS137, 1 for CS102 and CS103
        private readonly string switchInfoCommand;            // Could be "SW{0}:INFO?"
        private readonly string switchCommand;                // Could be "SW{0}:CLOS {1}" or "SW{0}? {1}" or something
        private readonly bool waitForOperationComplete;
        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;

        // Constructors
        public SwitchControllerDelegate(ISwitchController parentDevice, IConnection connection, ICatalogProvider catalogProvider)
            : this(parentDevice, connection, 2, "SW{0}:INFO?", "SW{0}:CLOS", false, catalogProvider)
        {
            this.parentDevice = parentDevice;           // This is the device that includes the RLM, normally (like an instrument)
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            this.fiberTypeConverter = new FiberTypeConverter();
            this.coreSizeConverter = new CoreSizeConverter();
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
        }

        /// <summary>
        /// switchCommand must contain {0} for the switch index; the channel, ";*OPC" and "?" are
        /// appended to it.
        /// </summary>
        public SwitchControllerDelegate(ISwitchController parentDevice, IConnection connection, int maximumSwitchIndex, string switchInfoCommand, string switchCommand, bool waitForOperationComplete, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;           // This is the device that includes the RLM, normally (like an instrument)
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            this.maximumSwitchIndex = maximumSwitchIndex;
            this.switchInfoCommand = switchInfoCommand;
            this.switchCommand = switchCommand;
            this.waitForOperationComplete = waitForOperationComplete;
            this.fiberTypeConverter = new FiberTypeConverter();
            this.coreSizeConverter = new CoreSizeConverter();
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            this.waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(parentDevice, connection, deviceExceptionDelegate, catalogProvider);
        }

        // Interface implementation
        // IDevice interface
        // Non-SwitchController unsupported stuff
        public void Dispose()
        {
            // Nothing to do
        }
        /// <summary>
        /// These IDevice members belong to the parent instrument, so this delegate throws for them
        /// rather than return values of its own.
        /// </summary>
        public List<DeviceSwitch> Switches => throw new NotSupportedException("This is not supported for the switch controller delegate.");
        public string Name => throw new NotSupportedException("This is not supported for the switch controller delegate.");
        public string SerialNumber => throw new NotSupportedException("This is not supported for the switch controller delegate.");
        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the switch controller delegate.");
        public string Address => throw new NotSupportedException("This is not supported for the switch controller delegate."); 
        public bool IsInitialized => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        [GenerateSyncMethod]
        public async Task<List<DeviceSwitch>> GetSwitchesAsync()
        {
            var switches = new List<DeviceSwitch>();

            // Now, let's figure out which switches are attached and their settings
            for (var switchNumber = 0; switchNumber <= maximumSwitchIndex; switchNumber++)
            {
                // Check what switches are attached and their settings
                var response =
                    await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                        parentDevice,
                        $"{string.Format(switchInfoCommand ?? "", switchNumber)}{Environment.NewLine}",
                        catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving switch {1} information.", parentDevice.Name, switchNumber)
                    );

                // A reply of "0" means no switch at this index. Any other reply must have 2, 4 or
                // 6 comma-separated fields: field 1 is the channel count, field 2 the text stored
                // on external switches, field 3 the firmware, and fields 4 and 5 the fiber type
                // and core size.
                if (response != "0")
                {
                    // These three are declared per switch, so a reply that leaves them blank
                    // reports them as unknown.
                    Version firmwareVersion = null;
                    var fiberType = EFiberType.Unknown;
                    var coreSize = ECoreSize.Unknown;

                    var responseComponents = response.Split(',');
                    if (responseComponents.Length != 2 && responseComponents.Length != 4 && responseComponents.Length != 6)
                    {
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch query for switch {1}. Response does not have correct format. Received: {2}.", parentDevice.Name, switchNumber, response));
                    }

                    // Field 1 is the channel count. It is checked for a number and then for being
                    // at least 1 before use.
                    if (!int.TryParse(responseComponents[1], out var numberOfChannels))
                    {
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch query for switch {1}. Response is not a valid number. Received: {2}. Full Response: {3}", parentDevice.Name, switchNumber, responseComponents[1], response));
                    }
                    if (numberOfChannels < 1)
                    { 
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch query for switch {1}. Channel count must be greater than 0. Received: {2}.", parentDevice.Name, switchNumber, numberOfChannels));
                    }

                    // Parse out the firmware version, if present
                    if (responseComponents.Length >= 4)
                    {
                        // An empty firmware field is allowed and leaves firmwareVersion null;
                        // a value that Version.Parse rejects ends the whole query with an
                        // exception.
                        if (!string.IsNullOrEmpty(responseComponents[3]))
                        {
                            try
                            {
                                firmwareVersion = Version.Parse(responseComponents[3]);
                            }
                            catch (Exception e)
                            {
                                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch query for switch {1}. Firmware version response is not a valid firmware version. Received: {2}. Full Response: {3}", parentDevice.Name, switchNumber, responseComponents[3], response), e);
                            }
                        }
                    }

                    // Parse out the fiber type and core size, if present
                    if (responseComponents.Length == 6)
                    {
                        // Both fields must be non-empty before either is parsed; if one is blank,
                        // both stay unknown.
                        if (!string.IsNullOrEmpty(responseComponents[4]) && !string.IsNullOrEmpty(responseComponents[5]))
                        {
                            try
                            {
                                // S = SM fiber, possibly other values for other fiber types
                                fiberType = fiberTypeConverter.ToEnum(responseComponents[4]);
                            }
                            catch (Exception e)
                            {
                                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch query for switch {1}. Fiber type response does not correspond to a fiber type. Expected: SM or MM. Received: {2}. Full Response: {3}", parentDevice.Name, switchNumber, responseComponents[4], response), e);
                            }

                            try
                            {
                                // 9 = 9um core size, possibly other values for other sizes
                                coreSize = coreSizeConverter.ToEnum(responseComponents[5]);
                            }
                            catch (Exception e)
                            {
                                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch query for switch {1}. Core size response does not correspond to a core size. Expected: 9, 50, 62.5, or 100. Received: {2}. Full Response: {3}", parentDevice.Name, switchNumber, responseComponents[5], response), e);
                            }
                        }
                    }

                    // Switch 0 is always added as a plain DeviceSwitch even when its reply has
                    // extra fields. Only indices above 0 with 4 or more fields become
                    // ExternalDeviceSwitch.
                    if (switchNumber == 0)
                    {
                        switches.Add(new DeviceSwitch(switchNumber, numberOfChannels));
                    }
                    else if (responseComponents.Length >= 4)
                    {
                        switches.Add(new ExternalDeviceSwitch(switchNumber, numberOfChannels, responseComponents[2], firmwareVersion, new FiberInformation(fiberType, coreSize)));
                    }
                    else
                    {
                        switches.Add(new DeviceSwitch(switchNumber, numberOfChannels));
                    }
                }
                else
                {
                    // Switch 0 is always present in the list; when the device reports none, it is
                    // listed with one channel. Missing higher indices are simply left out.
                    if (switchNumber == 0)
                    {
                        switches.Add(new DeviceSwitch(switchNumber, 1));
                    }
                }
            }
            return switches;
        }
        // ISwitchController interface
        [GenerateSyncMethod]
        public async Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
        {
            // All checks run before anything is sent, so a bad index or channel never reaches the
            // device.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();               // Throws exception
            deviceExceptionDelegate.ThrowExceptionIfNoSwitchAtIndex(switchIndex);              // Throws exception
            deviceExceptionDelegate.ThrowExceptionIfSwitchChannelOutOfRange(switchIndex, channel); // Throws exception

            string expectedResponse;
            string cmd;
            if (waitForOperationComplete)
            {
                // Wait for operation complete will MITIGATE the problem of this device not getting its response back by the time the host device goes to switch to the next channel
                cmd = $"{string.Format(switchCommand, switchIndex)} {channel};*OPC?";
                expectedResponse = "1";
            }
            else
            {
                // Without *OPC? the command queues *OPC and then reads the switch back, so the
                // reply is the channel itself. Example: index 1, channel 5 gives "SW1:CLOS
                // 5;*OPC;SW1:CLOS?" and expects "5".
                cmd = $"{string.Format(switchCommand, switchIndex)} {channel};*OPC;{string.Format(switchCommand, switchIndex)}?";
                expectedResponse = channel.ToString();
            }
            var response = (await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                parentDevice,
                cmd + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing switch {1} channel.", parentDevice.Name, switchIndex),
                cancellationToken)
                );
            if (response != expectedResponse)
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing switch {1} channel. Expected: {2}. Received: {3}.", parentDevice.Name, switchIndex, expectedResponse, response));
            }

            // The extra wait runs only after the reply has matched, so a wrong reply throws before
            // any waiting.
            if (waitForOperationComplete)
            {
                // Internally, this will throw the appropriate excpetions if the operation doesn't fully complete
                await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
            }

        }
        [GenerateSyncMethod]
        public async Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();                                             // Throws exception

            // Check that all of the switches exist
            foreach (var deviceSwitchAndChannel in deviceSwitchesAndChannels)
            {
                deviceExceptionDelegate.ThrowExceptionIfNoSwitchAtIndex(deviceSwitchAndChannel.DeviceSwitchIndex);              // Throws exception
            }

            // Check that all of the switch channels are valid
            foreach (var deviceSwitchAndChannel in deviceSwitchesAndChannels)
            {
                deviceExceptionDelegate.ThrowExceptionIfSwitchChannelOutOfRange(deviceSwitchAndChannel.DeviceSwitchIndex, deviceSwitchAndChannel.Channel); // Throws exception
            }

            // Switch each switch's channels
            var query = string.Empty;

            // force switch 0 change to be last
            var outputSwitchAndChannel = deviceSwitchesAndChannels.FirstOrDefault(deviceSwitchAndChannel => deviceSwitchAndChannel.DeviceSwitchIndex == 0);
            // The ordering puts switch 0 last; if another pair's index equals switch 0's channel,
            // that pair is moved just before it. Example: pairs (0→2),(1→3),(2→4) are sent as 1→3,
            // then 2→4, then 0→2.
            if (outputSwitchAndChannel != null)
            {
                // force this output channel to be set last
                var inputSwitchAndChannelPair = deviceSwitchesAndChannels.FirstOrDefault(deviceSwitchAndChannel => deviceSwitchAndChannel.DeviceSwitchIndex == outputSwitchAndChannel.Channel); ;
                if (inputSwitchAndChannelPair != null)
                {
                    // Except also drops duplicate pairs by equality, so a repeated pair is sent
                    // only once. Concat then appends both moved pairs in the fixed order.
                    deviceSwitchesAndChannels = deviceSwitchesAndChannels.Except(new[] { outputSwitchAndChannel, inputSwitchAndChannelPair }).Concat(new[] { inputSwitchAndChannelPair, outputSwitchAndChannel });
                }
                else
                {
                    deviceSwitchesAndChannels = deviceSwitchesAndChannels.Except(new[] { outputSwitchAndChannel }).Concat(new[] { outputSwitchAndChannel });
                }
            }
            
            foreach (var deviceSwitchAndChannel in deviceSwitchesAndChannels)
            {
                query += $"{string.Format(switchCommand, deviceSwitchAndChannel.DeviceSwitchIndex)} {deviceSwitchAndChannel.Channel};*OPC;";
            }
            // Trims the trailing semicolon so the final *OPC becomes the *OPC? query, which is why
            // the reply must be exactly "1". An empty sequence leaves an empty query, and
            // Substring then throws ArgumentOutOfRangeException.
            query = query.Substring(0, query.Length - 1);
            query += "?";

            // et voila!
            var response =
                (await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                    parentDevice,
                    $"{query}{Environment.NewLine}",
                    catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing multiple switches' channels.", parentDevice.Name),
                    cancellationToken
                ));
            // Only the trailing *OPC? produces a reply, so "1" is the whole expected response even
            // when several switches change.
            if (response != "1")
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing multiple switches' channels. Expected: 1. Received: {1}.", parentDevice.Name, response));
            }

            if (waitForOperationComplete)
            {
                // Internally, this will throw the appropriate excpetions if the operation doesn't fully complete
                await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
            }
        }

        [GenerateSyncMethod]
        public async Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();               // Throws exception
            deviceExceptionDelegate.ThrowExceptionIfNoSwitchAtIndex(switchIndex);              // Throws exception

            // Get the number of channels on the switch
            var numberOfSwitchChannels = parentDevice.Switches.First(deviceSwitch => deviceSwitch.Index == switchIndex).NumberOfChannels;

            // Get the currently set channel
            var response = (await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                parentDevice,
                $"{string.Format(switchCommand + "?", switchIndex)}{Environment.NewLine}",
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving switch {1} channel.", parentDevice.Name, switchIndex),
                cancellationToken)
            );
            if (!int.TryParse(response, out var activeChannel))
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch {1} channel query. Response is not a valid number. Received: {2}.", parentDevice.Name, switchIndex, response));
            }
            // 0 is accepted as a channel reply; only negative values or values above the switch's
            // channel count are rejected.
            if (activeChannel < 0)
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch {1} channel query. Response is not a valid channel. Channel cannot be less than 0. Received: {2}.", parentDevice.Name, switchIndex, activeChannel));
            }
            if (activeChannel > numberOfSwitchChannels)
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to switch {1} channel query. Response is not a valid channel. Channel cannot be greater than the number of channels on the switch. Switch channels: {2}. Received: {3}.", parentDevice.Name, switchIndex, numberOfSwitchChannels, activeChannel));
            }

            return activeChannel;
        }

        [GenerateSyncMethod]
        public Task InitializeAsync() => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        public ETimeout GetTimeout() => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        public void SetTimeout(ETimeout timeout) => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        [GenerateSyncMethod]
        public Task<bool> PingAsync() => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        [GenerateSyncMethod]
        public Task RefreshAsync() => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        [GenerateSyncMethod]
        public Task ResetAsync() => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the switch controller delegate.");

        public void Uninitialize() => throw new NotSupportedException("This is not supported for the switch controller delegate.");

    }
}
