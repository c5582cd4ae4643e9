using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Represents a Cybevel Polarity Meter.
    /// </summary>
    [GenerateSyncMethods]
    public partial class PTM : CybevelDevice, IPTM<EPTMModel>
    {
        #region Instance fields
        /// <summary>
        /// The number of channels in the device.
        /// </summary>
        private int numberOfChannels;

        /// <summary>
        /// The object that throws device exceptions.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Describes an object that waits for operations to complete.
        /// </summary>
        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;

        /// <summary>
        /// The object to configure the device timeout.
        /// </summary>
        private readonly InitializationTimeoutConfigurer timeoutConfigurer;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs the PTM with a connection, serial number, and catalog provider.
        /// </summary>
        /// <param name="connection">The connection to the device.</param>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <param name="catalogProvider">The catalog provider to use.</param>
        /// <param name="firmwareVersion">The firmware version of the device.</param>
        internal PTM(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version? firmwareVersion = null) : base(connection, serialNumber, firmwareVersion, catalogProvider)
        {
            // The exception delegate is built first because the wait delegate takes it as a
            // dependency; swapping these two lines would pass a null.
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(this, connection, deviceExceptionDelegate, catalogProvider);

            // A 20 second timeout is the working default; initialization narrows it temporarily
            // and restores the connection setting afterwards.
            SetTimeout(ETimeout.Long_20s);

            // create timeout configurer
            timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
        }
        #endregion

        /// <inheritdoc />
        public override string Name => "PTM";

        /// <inheritdoc />
        public EPTMModel Model
        {
            get
            {
                // check if uninitialized
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Note - PTM only has the PTM100 model available
                return EPTMModel.PTM100;
            }
        }

        /// <inheritdoc />
        public int NumberOfChannels
        {
            get
            {
                // check if uninitialized
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return numberOfChannels;
            }
            private set
            {
                numberOfChannels = value;
            }
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public override async Task InitializeAsync()
        {
            // configure timeout for initialization
            timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);

            // initialize base
            try
            {
                await base.InitializeAsync();
            }
            catch (Exception)
            {
                // restore the connection timeout before rethrowing
                timeoutConfigurer.RestoreTimeout();
                throw;
            }

            // set initializing flag
            IsInitializing = true;

            // The flags are cleared on both paths so a failed refresh never leaves the device
            // marked as initializing; the exception is rethrown unchanged.
            try
            {
                // refresh device
                await RefreshAsync();

                // set initialized flag
                IsInitialized = true;

                // set initializing flag
                IsInitializing = false;
            }
            catch (Exception)
            {
                // set initialized flag
                IsInitialized = false;

                // clear initializing flag
                IsInitializing = false;

                // rethrow
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the short initialization timeout never
                // leaks into later commands.
                timeoutConfigurer.RestoreTimeout();
            }
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public override async Task RefreshAsync()
        {
            // check if uninitialized
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // get and set number of channels
            NumberOfChannels = await GetNumberOfChannelsAsync();

            // set initialized flag
            IsInitialized = true;
        }

        /// <summary>
        /// Gets the number of channels in the PTM.
        /// </summary>
        /// <param name="cancellationToken">Optional. The cancellation token to cancel the request. Defaults to <see cref="CancellationToken.None"/>.</param>
        /// <exception cref="Exceptions.UnexpectedDeviceResponseException">Thrown when the response from the device is unexpected.</exception>
        /// <returns>The number of channels in the PTM.</returns>
        [GenerateSyncMethod]
        private async Task<int> GetNumberOfChannelsAsync(CancellationToken cancellationToken = default)
        {
            // get number of channels
            string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"CHAN?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving the number of channels.", Name), cancellationToken);

            // convert to number
            if (!int.TryParse(response, out int value))
            {
                // Any reply that is not a plain integer, including an empty string, is treated as
                // a device fault rather than zero channels.
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to channels query. Response is not a valid number. Received: {1}.", Name, response));
            }

            // check valid range
            if (value < 0)
            {
                // Zero is accepted as a channel count; only negative values are rejected.
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detectors query. Number of channels cannot be less than 0. Received: {1}.", Name, value));
            }

            return value;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default)
        {
            // check if uninitialized
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // check PTM channel range
            deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);

            // query
            string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"DETECT{channel}?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out mapping output channel {1} to a detector.", Name, channel), cancellationToken);

            // device will respond with a "-" if no detector found
            if (response == "-")
            {
                // A dash means the light from this channel reached no detector, which is a valid
                // result rather than an error.
                return null;
            }

            // convert to number
            if (!int.TryParse(response, out int value))
            {
                // Only the dash is special; any other non-numeric text is a protocol fault.
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to mapping output channel {1} to a detector. Response is not a valid number. Received: {2}.", Name, channel, response));
            }

            // check valid range
            if (value < 0)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to mapping output channel {1} to a detector. Mapped detector cannot be less than 0. Received: {2}.", Name, channel, value));
            }

            return value;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default)
        {
            // start building list of detectors
            List<int?> detectors = new();

            // check if uninitialized
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // check test channel range
            deviceExceptionDelegate.ThrowExceptionIfPTMNumberOfChannelsOutOfRange(numberOfChannels);

            // query
            string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"TEST:START{numberOfChannels};*OPC?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out starting polarity mapping operation.", Name), cancellationToken);

            // check result
            if (!int.TryParse(response, out int value))
            {
                // The start command is chained with *OPC?, so a successful start answers exactly
                // "1"; anything else aborts before waiting.
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response starting polarity mapping operation. Expected: 1. Received: {1}.", Name, response));
            }
            else if (value != 1)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response starting polarity mapping operation. Expected: 1. Received: {1}.", Name, value));
            }

            // wait for operation to complete
            await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);

            // after waiting, query for results
            response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"TEST:RES?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving polarity mapping results.", Name), cancellationToken);

            // device may have returned empty brackets, indicating that mapping was empty
            if (response.Length >= 2)
            {
                // remove surrounding square brackets (i.e. [ ])
                response = response.Substring(1, response.Length - 2);
            }

            // split
            string[] responseValues = response.Split(',');

            // first value should be number of detectors
            // note that response can be empty list - empty list should have length 1 (that single value being number of detectors)
            if (numberOfChannels != responseValues.Count() - 1)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to polarity mapping results query. Response format does not match expected response format. Number of response values does not correspond to the number of channels to map. Expected: {1}. Received: {2}. Full response: {3}.", Name, numberOfChannels, responseValues.Count() - 1, response));
            }

            // now get detectors
            int channel = 1;
            // Index 0 holds the detector count and is skipped, so entry i maps to channel i. For
            // example "[12,3,-,5]" with 3 channels yields 3, null, 5.
            for (int i = 1; i < responseValues.Length; ++i)
            {
                string resp = responseValues[i];

                // check it's not a dash
                if (resp == "-")
                {
                    // The channel counter still advances on a dash so later error messages name
                    // the right channel.
                    detectors.Add(null);
                    ++channel;
                    continue;
                }

                // convert to number
                if (!int.TryParse(resp, out int val))
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to polarity mapping results query for channel {1}. Response is not a valid number. Received: {2}.", Name, channel, resp));
                }

                // check valid range
                if (val < 0)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to polarity mapping results query for channel {1}. Mapped detector cannot be less than 0. Received: {2}.", Name, channel, val));
                }

                detectors.Add(val);
                ++channel;
            }

            // The list always has exactly numberOfChannels entries, in channel order starting at
            // channel 1.
            return detectors;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            // check if uninitialized
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // query
            string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"LAS:OFF;*OPC?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out turning off laser.", Name), cancellationToken);

            // check response
            if (!int.TryParse(response, out int val))
            {
                // The *OPC? suffix makes the device answer "1" only after the laser command
                // finishes, so the check also confirms completion.
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning off laser. Expected: 1. Received: {1}.", Name, response));
            }
            else if (val != 1)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning off laser. Expected: 1. Received: {1}.", Name, val));
            }
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            // check if uninitialized
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // check PTM channel range
            deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);

            // query
            string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"FVFL{channel};*OPC?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out turning on flashing VFL mode for channel {1}.", Name, channel), cancellationToken);

            // check response
            if (!int.TryParse(response, out int val))
            {
                // The same "1" completion reply is expected here as for the other *OPC? commands.
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on flashing VFL mode for channel {1}. Expected: 1. Received: {2}.", Name, channel, response));
            }
            else if (val != 1)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on flashing VFL mode for channel {1}. Expected: 1. Received: {2}.", Name, channel, val));
            }
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            // check if uninitialized
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // check PTM channel range
            deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);

            // query
            string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"VFL{channel};*OPC?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out turning on VFL mode for channel {1}.", Name, channel), cancellationToken);

            // check response
            if (!int.TryParse(response, out int val))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on VFL mode for channel {1}. Expected: 1. Received: {2}.", Name, channel, response));
            }
            else if (val != 1)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on VFL mode for channel {1}. Expected: 1. Received: {2}.", Name, channel, val));
            }
        }
    }
}
