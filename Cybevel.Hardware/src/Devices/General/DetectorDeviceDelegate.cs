/*
 * Runs the darking commands of a detector device over a connection it is given, on behalf of the
 * parent device passed to the constructor. Each darking method follows the same path: check that
 * the parent is initialized, check the detector number if there is one, send the command text
 * terminated by a new line, check the reply, and for dark commands wait for operation complete.
 * The async and sync versions repeat the same steps; the sync ones only drop the cancellation
 * token. Every identity, lifecycle and raw SCPI member of the interface throws
 * NotSupportedException, so only the darking members do any work.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace Cybevel.Hardware.Devices.General
{
    [GenerateSyncMethods]
    internal class DetectorDeviceDelegate : IDetectorDeviceWithDarking
    {
        /// <summary>
        /// The parent device's name goes into every timeout and error message. The same object is
        /// handed to the exception and wait helpers, so failures are reported against the parent
        /// and not against this delegate.
        /// </summary>
        private readonly IDetectorDevice parentDevice;
        private readonly IConnection connection;
        /// <summary>
        /// Used as a composite format string, with the detector number as argument {0}. Any other
        /// braces in it are read as format items, not sent as text.
        /// </summary>
        private readonly string darkDetectorCommand;
        /// <summary>
        /// Joined by plain concatenation, never formatted, so any braces in this command are sent
        /// to the device as they stand.
        /// </summary>
        private readonly string darkAllDetectorsCommand;
        private readonly ICatalogProvider catalogProvider;
        /// <summary>
        /// Checks and parses single-detector dark replies. The all-detectors path parses its reply
        /// inline instead.
        /// </summary>
        private readonly ResponseValidator responseValidator;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;

        /// <summary>
        /// Stores its arguments without null checks. The helpers share the parent and
        /// catalogProvider. deviceExceptionDelegate must be built before
        /// waitForOperationCompleteDelegate, which takes it as an argument so that wait failures
        /// are raised through the same exception builder.
        /// </summary>
        public DetectorDeviceDelegate(IDetectorDevice parentDevice, IConnection connection, string darkDetectorCommand, string darkAllDetectorsCommand, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.darkDetectorCommand = darkDetectorCommand;
            this.darkAllDetectorsCommand = darkAllDetectorsCommand;
            this.catalogProvider = catalogProvider;
            responseValidator = new(catalogProvider);
            deviceExceptionDelegate = new(parentDevice, catalogProvider);
            waitForOperationCompleteDelegate = new(parentDevice, connection, deviceExceptionDelegate, catalogProvider);
        }

        /// <summary>
        /// Releases nothing. The connection passed in is not disposed here and stays usable for its
        /// other holders.
        /// </summary>
        public void Dispose()
        {
        }

        #region --- IDevice Members ---

        /// <summary>
        /// The device's name, e.g. MT1020B.
        /// </summary>
        public string Name => throw new NotSupportedException("This is not supported for the detector device delegate.");

        /// <summary>
        /// The device serial number.
        /// </summary>
        public string SerialNumber => throw new NotSupportedException("This is not supported for the detector device delegate.");

        /// <summary>
        /// The device firmware version.
        /// </summary>
        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the detector device delegate.");

        /// <summary>
        /// The device VISA address, e.g. TCPIP0::169.254.7.47::5025::SOCKET.
        /// </summary>
        public string Address => throw new NotSupportedException("This is not supported for the detector device delegate.");

        /// <summary>
        /// Indicates whether the device is initialized; i.e. whether Initialize has been called and Uninitialize has not been called since.
        /// </summary>
        public bool IsInitialized => throw new NotSupportedException("This is not supported for the detector device delegate.");
        #endregion

        #region --- IDetectorDevice Members ---

        /// <summary>
        /// The number of detectors.
        /// </summary>
        public int NumberOfDetectors => throw new NotSupportedException("This is not supported for the detector device delegate.");

        /// <summary>
        /// The collection of detectors.
        /// </summary>
        public IReadOnlyList<Cybevel.Hardware.Devices.Modular.Modules.IModule> Detectors => throw new NotSupportedException("This is not supported for the detector device delegate.");
        #endregion

        #region --- IDetectorDeviceWithDarking Methods ---

        /// <summary>
        /// Darks all detectors.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public async Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            // The initialization check comes first, so nothing is written to the connection while
            // the parent is uninitialized.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Appending ";*OPC?" in the same line makes the device answer only after the dark
            // command is processed. The expected answer is 1. A timeout surfaces as the exception
            // thrown by the query helper, carrying this localized message.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, darkAllDetectorsCommand + ";*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking all detectors.", parentDevice.Name), cancellationToken);
            // The reply is checked in two stages. A reply that is not an integer is reported with
            // its raw text, and an integer other than 1 is reported with the parsed number.
            // int.TryParse accepts leading and trailing whitespace, so " 1" passes, while "0" or
            // "1.0" throws.
            if (!int.TryParse(response, out int result))
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking all detectors. Expected: 1. Received: {1}.", parentDevice.Name, response));
            }
            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking all detectors. Expected: 1. Received: {1}.", parentDevice.Name, result));
            }
            // The *OPC? answer has already been received, but a further operation-complete wait
            // through the helper is still run before returning. The caller's token is passed on to
            // that wait.
            await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
        }
        #endregion

        #region --- IDevice/ICybevelDevice Methods ---
        /// <summary>
        /// The lifecycle members of the device interface all throw, because initialization,
        /// pinging, refresh and reset belong to the parent device, not to this delegate.
        /// </summary>
        [GenerateSyncMethod]
        public Task InitializeAsync() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        [GenerateSyncMethod]
        public Task<bool> PingAsync() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        [GenerateSyncMethod]
        public Task RefreshAsync() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        [GenerateSyncMethod]
        public Task ResetAsync() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        /// <summary>
        /// Timeouts cannot be read or set here; both accessors throw whatever value is passed.
        /// </summary>
        public void SetTimeout(ETimeout timeout) => throw new NotSupportedException("This is not supported for the detector device delegate.");

        public ETimeout GetTimeout() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        public void Uninitialize() => throw new NotSupportedException("This is not supported for the detector device delegate.");
        #endregion

        #region --- IDetectorDevice Methods ---

        /// <summary>
        /// Darks detector.
        /// </summary>
        /// <param name="detector">The detector / photo diode number, e.g. 1.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public async Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The detector number is checked after the initialization check and before any command
            // is built. An unknown number therefore never reaches the device.
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            // Example: with darkDetectorCommand "X{0}" and detector 2, the text sent is "X2;*OPC?"
            // followed by Environment.NewLine. The newline is added after formatting, so it is
            // never part of the format string.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, string.Format(
                $"{darkDetectorCommand};*OPC?",
                detector) + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking detector {1}.", parentDevice.Name, detector), cancellationToken);
            // The reply is checked by the shared validator together with the detector number. The
            // operation-complete wait runs only if that check does not throw.
            responseValidator.ValidateModuleDarkResponse(parentDevice, detector, response, true);
            await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
        }

        /// <summary>
        /// Gets detector's dark state.
        /// </summary>
        /// <param name="detector">The detector / photo diode number, e.g. 1.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <returns>The detector's dark state.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public async Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            // The state query appends "?" to the same format string and has no *OPC?. Example:
            // "X{0}" with detector 3 sends "X3?", and the reply is the state itself. No
            // operation-complete wait follows, since nothing is changed on the device.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, string.Format(
                $"{darkDetectorCommand}?",
                detector) + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving dark state of detector {1}.", parentDevice.Name, detector), cancellationToken);
            // Parsing into EDarkState and rejecting an unexpected reply are both done by the
            // validator, so this method adds no handling of its own.
            return responseValidator.ValidateAndParseModuleDarkStateResponse(parentDevice, detector, response, true);
        }
        #endregion

        #region --- IDevice/ICybevelDevice Methods ---
        /// <summary>
        /// Raw SCPI access is not offered through the delegate. Query, write and read throw rather
        /// than passing commands through to the connection.
        /// </summary>
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the detector device delegate.");

        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the detector device delegate.");

        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the detector device delegate.");
        #endregion

        #region --- Custom sync code; not regenerated ---
        #region --- IDetectorDeviceWithDarking Sync Methods ---

        /// <summary>
        /// Darks all detectors.
        /// </summary>
        public void DarkAllDetectors()
        {
            // Same steps and messages as DarkAllDetectorsAsync, using the blocking query helper.
            // There is no cancellation token, so the call blocks until the reply arrives or the
            // connection times out.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            var response = connection.QueryOrThrowDeviceTimeoutException(parentDevice, darkAllDetectorsCommand + ";*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking all detectors.", parentDevice.Name));
            // Same two-stage check as the async version: unparsable text is reported raw, any
            // other integer is reported as parsed.
            if (!int.TryParse(response, out int result))
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking all detectors. Expected: 1. Received: {1}.", parentDevice.Name, response));
            }
            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking all detectors. Expected: 1. Received: {1}.", parentDevice.Name, result));
            }
            // Blocking counterpart of the async wait; it is reached only once the reply was
            // exactly 1.
            waitForOperationCompleteDelegate.WaitForOperationComplete();
        }
        #endregion

        #region --- IDevice/ICybevelDevice Sync Methods ---
        /// <summary>
        /// Sync lifecycle members throw just like their async counterparts.
        /// </summary>
        public void Initialize() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        public bool Ping() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        public void Refresh() => throw new NotSupportedException("This is not supported for the detector device delegate.");

        public void Reset() => throw new NotSupportedException("This is not supported for the detector device delegate.");
        #endregion

        #region --- IDetectorDevice Sync Methods ---

        /// <summary>
        /// Darks detector.
        /// </summary>
        /// <param name="detector">The detector / photo diode number, e.g. 1.</param>
        public void DarkDetector(int detector)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            // Builds the same text as DarkDetectorAsync: the formatted command, then ";*OPC?",
            // then Environment.NewLine.
            var response = connection.QueryOrThrowDeviceTimeoutException(parentDevice, string.Format(
                $"{darkDetectorCommand};*OPC?",
                detector) + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking detector {1}.", parentDevice.Name, detector));
            responseValidator.ValidateModuleDarkResponse(parentDevice, detector, response, true);
            waitForOperationCompleteDelegate.WaitForOperationComplete();
        }

        /// <summary>
        /// Gets detector's dark state.
        /// </summary>
        /// <param name="detector">The detector / photo diode number, e.g. 1.</param>
        /// <returns>The detector's dark state.</returns>
        public EDarkState GetDetectorDarkState(int detector)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            // Same "?" query as the async version, with no *OPC? and no wait afterwards. The reply
            // goes straight to the validator for parsing.
            var response = connection.QueryOrThrowDeviceTimeoutException(parentDevice, string.Format(
                $"{darkDetectorCommand}?",
                detector) + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving dark state of detector {1}.", parentDevice.Name, detector));
            return responseValidator.ValidateAndParseModuleDarkStateResponse(parentDevice, detector, response, true);
        }
        #endregion

        #region --- IDevice/ICybevelDevice Sync Methods ---
        /// <summary>
        /// Like the async raw-access members, these throw for any command.
        /// </summary>
        public string Query(string command) => throw new NotSupportedException("This is not supported for the detector device delegate.");

        public void Write(string command) => throw new NotSupportedException("This is not supported for the detector device delegate.");

        public string Read() => throw new NotSupportedException("This is not supported for the detector device delegate.");
        #endregion
        #endregion
    }
}

#pragma warning restore CS0108 // Member hides inherited member; missing new keyword
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
