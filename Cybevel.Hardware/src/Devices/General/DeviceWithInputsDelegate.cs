/*
 * Sends input-channel queries and switch commands to a multi-input device over a shared connection
 * on behalf of a parent device, and checks each reply before returning. The parent supplies the
 * name used in messages and the input count used for range checks. The two helper delegates built
 * in the constructor supply the uninitialized and range guards and the final completion wait. Only
 * the input channel getter and changer do work; every other IDeviceWithInputs member throws
 * NotSupportedException, so identity, timeouts and raw I/O stay with the parent. Each async
 * operation has a synchronous counterpart that runs the same steps in the same order.
 */
using Hardware.Generators.Attributes;

using System;
using System.Threading;
using System.Threading.Tasks;

using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Exceptions;

using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.General
{
    [GenerateSyncMethods]
    internal class DeviceWithInputsDelegate : IDeviceWithInputs
    {
        /// <summary>
        /// Shared with the parent device; this class only issues queries on it and never opens,
        /// closes or disposes it.
        /// </summary>
        private readonly IConnection connection;
        private readonly IDeviceWithInputs parentDevice;
        private readonly ICatalogProvider catalogProvider;

        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Command stem for the device's input switch: a question mark is appended to read the
        /// channel, and a space plus the channel number to set it.
        /// </summary>
        private readonly string inputSwitchCommand;

        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;

        public DeviceWithInputsDelegate(IDeviceWithInputs parentDevice, IConnection connection, string inputSwitchCommand, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.catalogProvider = catalogProvider;

            this.inputSwitchCommand = inputSwitchCommand;

            // Both delegates receive parentDevice rather than this instance, because this
            // instance's own device properties all throw NotSupportedException.
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(parentDevice, connection, deviceExceptionDelegate, catalogProvider);
        }

        /// <summary>
        /// There is nothing to release here, since the connection belongs to the parent and
        /// disposing this object leaves it untouched.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// These identity and state properties throw; callers, and the range check below, read
        /// NumberOfInputs and Name from parentDevice instead.
        /// </summary>
        public int NumberOfInputs
        {
            get { throw new NotSupportedException("This is not supported for the device with inputs delegate."); }
        }

        public string Name
        {
            get { throw new NotSupportedException("This is not supported for the device with inputs delegate."); }
        }

        public string SerialNumber
        {
            get { throw new NotSupportedException("This is not supported for the device with inputs delegate."); }
        }

        public Version FirmwareVersion
        {
            get { throw new NotSupportedException("This is not supported for the device with inputs delegate."); }
        }

        public string Address
        {
            get { throw new NotSupportedException("This is not supported for the device with inputs delegate."); }
        }

        public bool IsInitialized
        {
            get { throw new NotSupportedException("This is not supported for the device with inputs delegate."); }
        }

        [GenerateSyncMethod]
        public async Task<int> GetInputChannelAsync(CancellationToken cancellationToken = default)
        {
            // The uninitialized guard runs before the query, so if it throws nothing is sent to
            // the device.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // The query is the switch command plus '?' and a newline; the localized text is the
            // message used if the connection times out.
            var inputChannelResponseString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, inputSwitchCommand + "?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving input channel.", parentDevice.Name), cancellationToken);
            int inputChannelResponse;
            // Int32.TryParse accepts surrounding whitespace and a leading sign, so a reply like '
            // 2' parses; a reply that is not an integer is reported verbatim.
            if (!Int32.TryParse(inputChannelResponseString, out inputChannelResponse)) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to input channel query. Response is not a valid number. Received: {1}.", parentDevice.Name, inputChannelResponseString));
            }

            // Valid channels run from 1 to the parent's NumberOfInputs inclusive: with 4 inputs,
            // replies 1 through 4 are returned, while 0, -1 or 5 raise
            // UnexpectedDeviceResponseException.
            if (inputChannelResponse < 1) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to input channel query. Input channel cannot be less than 1. Received: {1}.", parentDevice.Name, inputChannelResponse));
            }

            if (inputChannelResponse > parentDevice.NumberOfInputs) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to input channel query. Input channel cannot be greater than the number of inputs. Inputs: {1}. Received: {2}.", parentDevice.Name, parentDevice.NumberOfInputs, inputChannelResponse));
            }
            return inputChannelResponse;
        }

        [GenerateSyncMethod]
        public async Task ChangeInputChannelAsync(int input, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // The requested channel is checked before the command is built, so when this guard
            // throws nothing is written to the device.
            deviceExceptionDelegate.ThrowExceptionIfInputChannelOutOfRange(input);

            // The setting and *OPC? go out in one line: channel 3 becomes the switch command, a
            // space, 3, then ';*OPC?' and a newline. The device answers the *OPC? part once the
            // switch has been processed.
            var changeInputChannelResponse = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $"{inputSwitchCommand} {input};*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing input channel.", parentDevice.Name), cancellationToken);

            // The reply is compared as an exact string, so only "1" passes; unlike the channel
            // query, any whitespace or other text counts as unexpected.
            if (changeInputChannelResponse != "1") {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing input channel. Expected: 1. Received: {1}.", parentDevice.Name, changeInputChannelResponse));
            }

            // The extra completion wait runs only after the *OPC? reply has been checked, and it
            // shares the caller's cancellation token.
            await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
        }

        /// <summary>
        /// Initialization, timeouts, ping, refresh, reset and raw I/O belong to the parent device,
        /// so these members all throw NotSupportedException.
        /// </summary>
        [GenerateSyncMethod]
        public Task InitializeAsync()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public ETimeout GetTimeout()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public void SetTimeout(ETimeout timeout)
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        [GenerateSyncMethod]
        public Task<bool> PingAsync()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        [GenerateSyncMethod]
        public Task RefreshAsync()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        [GenerateSyncMethod]
        public Task ResetAsync()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public void Uninitialize()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        /// <summary>
        /// Synchronous twin of GetInputChannelAsync: the same query, the same parse and the same
        /// 1-to-NumberOfInputs check, without a cancellation token.
        /// </summary>
        public int GetInputChannel()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var inputChannelResponseString = connection.QueryOrThrowDeviceTimeoutException(parentDevice, inputSwitchCommand + "?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving input channel.", parentDevice.Name));
            int inputChannelResponse;
            if (!Int32.TryParse(inputChannelResponseString, out inputChannelResponse)) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to input channel query. Response is not a valid number. Received: {1}.", parentDevice.Name, inputChannelResponseString));
            }

            if (inputChannelResponse < 1) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to input channel query. Input channel cannot be less than 1. Received: {1}.", parentDevice.Name, inputChannelResponse));
            }

            if (inputChannelResponse > parentDevice.NumberOfInputs) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to input channel query. Input channel cannot be greater than the number of inputs. Inputs: {1}. Received: {2}.", parentDevice.Name, parentDevice.NumberOfInputs, inputChannelResponse));
            }
            return inputChannelResponse;
        }

        /// <summary>
        /// Synchronous twin of ChangeInputChannelAsync. It keeps the same order: guard, range
        /// check, combined set-and-*OPC? query, reply check, then completion wait.
        /// </summary>
        public void ChangeInputChannel(int input)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            deviceExceptionDelegate.ThrowExceptionIfInputChannelOutOfRange(input);

            var changeInputChannelResponse = connection.QueryOrThrowDeviceTimeoutException(parentDevice, $"{inputSwitchCommand} {input};*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing input channel.", parentDevice.Name));

            if (changeInputChannelResponse != "1") {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing input channel. Expected: 1. Received: {1}.", parentDevice.Name, changeInputChannelResponse));
            }

            waitForOperationCompleteDelegate.WaitForOperationComplete();
        }

        /// <summary>
        /// Like their async forms, these device-level operations are unsupported here.
        /// </summary>
        public void Initialize()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public bool Ping()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public void Refresh()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public void Reset()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public string Query(string command)
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public void Write(string command)
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }

        public string Read()
        {
            throw new NotSupportedException("This is not supported for the device with inputs delegate.");
        }
    }
}
