/*
 * Drives one polarization controller, which may be a numbered module of a larger device, by
 * sending text commands over an IConnection and checking each reply. Every operation runs in the
 * same order. First it builds a localized timeout message, then it runs the
 * DeviceExceptionDelegate precondition checks. It then sends one command line and parses or
 * compares the reply, throwing UnexpectedDeviceResponseException when the reply does not fit. The
 * module index is turned into text once, in indexCommandValue, and placed after POL in every
 * command; hideModuleTerminology picks message wording without the module number. Each async
 * method has a blocking twin that repeats the same steps without a cancellation token.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Hardware.Generators.Attributes;

using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Polarization
{
    /// <summary>
    /// Talks to real hardware. All fields are readonly and set in the constructor, so everything
    /// specific to one call lives in locals and one instance can serve repeated calls unchanged.
    /// </summary>
    [GenerateSyncMethods]
    internal class PolarizationControllerDelegate :
        IPolarizationController
    {
        #region Fields

        /// <summary>
        /// Supplies the Name used in every message. It is also handed to the connection and to both
        /// helper delegates, so their exceptions refer to the same device.
        /// </summary>
        private readonly IDevice parentDevice;
        /// <summary>
        /// Carries every command; each method here calls the query on it exactly once and works
        /// only with the single reply string it returns.
        /// </summary>
        private readonly IConnection connection;
        /// <summary>
        /// Runs the checks each method makes before sending: initialized device, waveplate index
        /// and polarization state.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly ICatalogProvider catalogProvider;
        /// <summary>
        /// Converts between EPolarizationState and the device's reply text. The get methods catch
        /// the ArgumentException from ToEnum and rethrow it as a device-response error.
        /// </summary>
        private readonly PolarizationStateConverter polarizationStateConverter;
        /// <summary>
        /// Null when the device is addressed without a module number; also passed to the waveplate
        /// range check together with hideModuleTerminology.
        /// </summary>
        private readonly int? index;
        /// <summary>
        /// Index 2 gives the command prefix POL2, and a null index gives POL because this string is
        /// then empty. The same text is the module number shown in messages.
        /// </summary>
        private readonly string indexCommandValue;
        /// <summary>
        /// When true, every message drops the word module and the module number; commands are
        /// unaffected and still carry indexCommandValue.
        /// </summary>
        private readonly bool hideModuleTerminology;
        /// <summary>
        /// Chooses between two command forms in the set methods. One ends with *OPC? and expects 1,
        /// followed by an extra wait. The other ends with *OPC plus a read-back query, and the
        /// reply must echo the value written.
        /// </summary>
        private readonly bool waitForOperationComplete;
        /// <summary>
        /// Used only by the set methods, only when waitForOperationComplete is true, and only after
        /// the reply has passed its check.
        /// </summary>
        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;

        #endregion

        /// <summary>
        /// Builds both helpers from the same device and catalog provider so their messages agree.
        /// The wait helper also receives this instance's exception delegate, so its errors follow
        /// the same rules.
        /// </summary>
        internal PolarizationControllerDelegate(
            IDevice parentDevice,
            int? index,
            IConnection connection,
            bool hideModuleTerminology,
            bool waitForOperationComplete,
            ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            this.polarizationStateConverter = new PolarizationStateConverter();
            this.index = index;
            // Computed once here so that every command string and message can use it without a
            // null check.
            this.indexCommandValue = index.HasValue ? index.ToString() : string.Empty;
            this.hideModuleTerminology = hideModuleTerminology;
            this.waitForOperationComplete = waitForOperationComplete;
            this.waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(
                parentDevice,
                connection,
                this.deviceExceptionDelegate,
                catalogProvider);
        }

        /// <summary>
        /// Sends POL&lt;n&gt;:STATE? and converts the reply to EPolarizationState. A reply the
        /// converter rejects becomes an UnexpectedDeviceResponseException that quotes the raw text.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<EPolarizationState> GetPolarizationStateAsync(
            CancellationToken cancellationToken = default)
        {
            // Localized before any check so the text is ready to pass with the query. The two
            // variants differ only in whether the module number appears.
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving module {1} polarization state.",
                    this.parentDevice.Name,
                    this.indexCommandValue);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving polarization state.",
                    this.parentDevice.Name);
            }

            // Checked before sending, so an uninitialized device raises its own exception instead
            // of a timeout or an unreadable reply.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Environment.NewLine is appended as the command terminator. For module 1 the line
            // sent is POL1:STATE?, and the reply goes straight to the converter.
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                this.parentDevice,
                $"POL{this.indexCommandValue}:STATE?" + Environment.NewLine,
                timeoutExceptionMessage,
                cancellationToken);

            // Only the converter call is inside the try. Timeout and cancellation exceptions from
            // the query above pass through unchanged, and only ArgumentException is translated.
            try
            {
                return this.polarizationStateConverter.ToEnum(response);
            }
            catch (ArgumentException)
            {
                // Both branches throw; the second runs only when module wording is hidden and so
                // leaves out indexCommandValue.
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module {1} polarization state query. " +
                            "Expected: Number between 0 and 6. Received: {2}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to polarization state query. Expected: Number between 0 " +
                        "and 6. Received: {1}.",
                        this.parentDevice.Name,
                        response));
            }
        }

        /// <summary>
        /// Reads one waveplate position. The value is returned only if it parses as a number within
        /// -180 to 180, bounds included.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetWaveplatePositionAsync(
            int waveplateIndex,
            CancellationToken cancellationToken = default)
        {
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving module {1} waveplate {2} position.",
                    this.parentDevice.Name,
                    this.indexCommandValue,
                    waveplateIndex);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving waveplate {1} position.",
                    this.parentDevice.Name,
                    waveplateIndex);
            }

            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The waveplate index is checked against this module before anything is sent, so an
            // invalid index never reaches the device.
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                this.index,
                this.hideModuleTerminology);

            // For module 1 and waveplate 0 the line sent is POL1:WP0? followed by the newline.
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                this.parentDevice,
                $"POL{this.indexCommandValue}:WP{waveplateIndex}?" + Environment.NewLine,
                timeoutExceptionMessage,
                cancellationToken);

            // Parsing uses the invariant culture, so a reply of 12.50 reads as 12.5 on any machine
            // locale. NumberStyles.Float also accepts a sign and an exponent, so 4.5E1 reads as
            // 45.
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var position))
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module {1} waveplate {2} position query. Response is " +
                            "not a valid number. Received: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to waveplate {1} position query. Response is not a valid " +
                        "number. Received: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        response));
            }

            // A number that parses but falls outside the range is reported as a bad device reply,
            // since the caller supplied nothing wrong. The message shows the parsed value, and
            // -180 and 180 themselves pass.
            if(position < -180 || position > 180)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module {1} waveplate {2} position query. Response is " +
                            "not a valid waveplate position. Expected: Value between -180 and 180. " +
                            "Received: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            position));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to waveplate {1} position query. Response is not a valid " +
                        "waveplate position. Expected: Value between -180 and 180. Received: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        position));
            }

            return position;
        }

        /// <summary>
        /// Writes the new state and confirms it within the same command line, then waits for
        /// completion when configured to.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetPolarizationStateAsync(
            EPolarizationState polarizationState,
            CancellationToken cancellationToken = default)
        {
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out setting module {1} polarization state.",
                    this.parentDevice.Name,
                    this.indexCommandValue);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out setting polarization state.",
                    this.parentDevice.Name);
            }

            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Runs before the converter and before sending, so a rejected state leaves the device
            // untouched.
            this.deviceExceptionDelegate.ThrowExceptionIfPolarizationStateIsUnknown(polarizationState);

            var polarizationStateValue = this.polarizationStateConverter.ToString(polarizationState);
            string command;
            string expectedResponse;

            // With waiting on, *OPC? makes the device answer 1 once the setting is processed. With
            // waiting off, *OPC is sent and the trailing STATE? query makes the reply carry the
            // state just written. That reply is compared with the converter text that was sent.
            if (this.waitForOperationComplete)
            {
                command = $"POL{this.indexCommandValue}:STATE {polarizationStateValue};*OPC?";
                expectedResponse = "1";
            }
            else
            {
                command = $"POL{this.indexCommandValue}:STATE {polarizationStateValue};*OPC;POL{this.indexCommandValue}:STATE?";
                expectedResponse = polarizationStateValue;
            }

            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                this.parentDevice,
                command + Environment.NewLine,
                timeoutExceptionMessage,
                cancellationToken);

            // The comparison is ordinal and exact, so any reply that differs by even one character
            // from 1 or from the sent state text throws.
            if (response != expectedResponse)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response setting module {1} polarization state. Expected: {2}. " +
                            "Received: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            expectedResponse,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response setting polarization state. Expected: {1}. Received: {2}.",
                        this.parentDevice.Name,
                        expectedResponse,
                        response));
            }

            // The extra wait starts only after the reply check has passed, so a mismatched reply
            // never blocks on completion.
            if (this.waitForOperationComplete)
            {
                await this.waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(
                    cancellationToken);
            }
        }

        /// <summary>
        /// Checks the waveplate index and the position range, writes the position with two decimals
        /// and verifies the reply. With waiting on, it then waits for completion.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetWaveplatePositionAsync(
            int waveplateIndex,
            double position,
            CancellationToken cancellationToken = default)
        {
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(

                    "{0} connection timed out setting module {1} waveplate {2} position.",
                    this.parentDevice.Name,
                    this.indexCommandValue,
                    waveplateIndex);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(

                    "{0} connection timed out setting waveplate {1} position.",
                    this.parentDevice.Name,
                    waveplateIndex);
            }

            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                this.index,
                this.hideModuleTerminology);

            // An out-of-range position is the caller's error, so ArgumentException is thrown
            // before the device is contacted. Both bounds are inclusive.
            if (position < -180 || position > 180)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new ArgumentException(
                        this.catalogProvider.CurrentCatalog.GetString(
                            "{0} module {1} waveplate {2} position out of range. Waveplate position must be " +
                            "between -180 and 180. Waveplate position: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            position));
                }

                throw new ArgumentException(
                    this.catalogProvider.CurrentCatalog.GetString(
                        "{0} waveplate {1} position out of range. Waveplate position must be between -180 and " +
                        "180. Waveplate position: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        position));
            }

            string command;
            string expectedResponse;

            // The position always goes out as F2 in the invariant culture. For example, 12.5
            // becomes 12.50, -180 becomes -180.00, and 0.125 is rounded to two places.
            if (this.waitForOperationComplete)
            {
                command = $"POL{this.indexCommandValue}:WP{waveplateIndex} {position.ToString("F2", CultureInfo.InvariantCulture)};*OPC?";
                expectedResponse = "1";
            }
            else
            {
                command = $"POL{this.indexCommandValue}:WP{waveplateIndex} {position.ToString("F2", CultureInfo.InvariantCulture)};*OPC;POL{this.indexCommandValue}:WP{waveplateIndex}?";
                // Without waiting, the reply must equal the exact F2 text sent. For 12.5 the
                // expected reply is 12.50, so a reply of 12.5 fails the check below.
                expectedResponse = position.ToString("F2", CultureInfo.InvariantCulture);
            }

            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                this.parentDevice,
                command + Environment.NewLine,
                timeoutExceptionMessage,
                cancellationToken);

            // Same exact-match rule as for the state: the reply must be 1 or the echoed F2 value,
            // depending on the command form.
            if (response != expectedResponse)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response setting module {1} waveplate {2} position. Expected: {3}. " +
                            "Received: {4}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            expectedResponse,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response setting waveplate {1} position. Expected: {2}. Received: {3}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        expectedResponse,
                        response));
            }

            if (this.waitForOperationComplete)
            {
                await this.waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(
                    cancellationToken);
            }
        }

        /// <summary>
        /// Blocking twin of GetPolarizationStateAsync, with the same command, messages and error
        /// translation.
        /// </summary>
        public EPolarizationState GetPolarizationState()
        {
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving module {1} polarization state.",
                    this.parentDevice.Name,
                    this.indexCommandValue);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving polarization state.",
                    this.parentDevice.Name);
            }

            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // No cancellation token exists here, so the call ends only when the synchronous query
            // returns or throws.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                this.parentDevice,
                $"POL{this.indexCommandValue}:STATE?" + Environment.NewLine,
                timeoutExceptionMessage);

            try
            {
                return this.polarizationStateConverter.ToEnum(response);
            }
            catch (ArgumentException)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module {1} polarization state query. " +
                            "Expected: Number between 0 and 6. Received: {2}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to polarization state query. Expected: Number between 0 " +
                        "and 6. Received: {1}.",
                        this.parentDevice.Name,
                        response));
            }
        }

        /// <summary>
        /// Blocking twin of GetWaveplatePositionAsync, with the same index check, parse rules and
        /// range check.
        /// </summary>
        public double GetWaveplatePosition(int waveplateIndex)
        {
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving module {1} waveplate {2} position.",
                    this.parentDevice.Name,
                    this.indexCommandValue,
                    waveplateIndex);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving waveplate {1} position.",
                    this.parentDevice.Name,
                    waveplateIndex);
            }

            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                this.index,
                this.hideModuleTerminology);

            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                this.parentDevice,
                $"POL{this.indexCommandValue}:WP{waveplateIndex}?" + Environment.NewLine,
                timeoutExceptionMessage);

            // A reply of 45 or 4.5E1 parses to 45; text that is not a number fails here and is
            // reported with the raw reply.
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var position))
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module {1} waveplate {2} position query. Response is " +
                            "not a valid number. Received: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to waveplate {1} position query. Response is not a valid " +
                        "number. Received: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        response));
            }

            // A reply of 200 parses but is rejected here. The message shows the parsed number
            // rather than the raw text.
            if (position < -180 || position > 180)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module {1} waveplate {2} position query. Response is " +
                            "not a valid waveplate position. Expected: Value between -180 and 180. " +
                            "Received: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            position));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to waveplate {1} position query. Response is not a valid " +
                        "waveplate position. Expected: Value between -180 and 180. Received: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        position));
            }

            return position;
        }

        /// <summary>
        /// Blocking twin of SetPolarizationStateAsync, with the same checks, command forms and
        /// reply comparison.
        /// </summary>
        public void SetPolarizationState(EPolarizationState polarizationState)
        {
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out setting module {1} polarization state.",
                    this.parentDevice.Name,
                    this.indexCommandValue);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out setting polarization state.",
                    this.parentDevice.Name);
            }

            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfPolarizationStateIsUnknown(polarizationState);

            var polarizationStateValue = this.polarizationStateConverter.ToString(polarizationState);
            string command;
            string expectedResponse;

            // The same two command forms as the async method; which one is used is fixed per
            // instance by waitForOperationComplete.
            if (this.waitForOperationComplete)
            {
                command = $"POL{this.indexCommandValue}:STATE {polarizationStateValue};*OPC?";
                expectedResponse = "1";
            }
            else
            {
                command = $"POL{this.indexCommandValue}:STATE {polarizationStateValue};*OPC;POL{this.indexCommandValue}:STATE?";
                expectedResponse = polarizationStateValue;
            }

            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                this.parentDevice,
                command + Environment.NewLine,
                timeoutExceptionMessage);

            if (response != expectedResponse)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response setting module {1} polarization state. Expected: {2}. " +
                            "Received: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            expectedResponse,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response setting polarization state. Expected: {1}. Received: {2}.",
                        this.parentDevice.Name,
                        expectedResponse,
                        response));
            }

            // Blocking completion wait, reached only after the reply check has passed.
            if (this.waitForOperationComplete)
            {
                this.waitForOperationCompleteDelegate.WaitForOperationComplete();
            }
        }

        /// <summary>
        /// Blocking twin of SetWaveplatePositionAsync.
        /// </summary>
        public void SetWaveplatePosition(int waveplateIndex, double position)
        {
            string timeoutExceptionMessage;
            if (!this.hideModuleTerminology)
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(

                    "{0} connection timed out setting module {1} waveplate {2} position.",
                    this.parentDevice.Name,
                    this.indexCommandValue,
                    waveplateIndex);
            }
            else
            {
                timeoutExceptionMessage = this.catalogProvider.CurrentCatalog.GetString(

                    "{0} connection timed out setting waveplate {1} position.",
                    this.parentDevice.Name,
                    waveplateIndex);
            }

            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                this.index,
                this.hideModuleTerminology);

            // Runs after the index check, so when both the index and the position are bad the
            // index error is the one raised.
            if (position < -180 || position > 180)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new ArgumentException(
                        this.catalogProvider.CurrentCatalog.GetString(
                            "{0} module {1} waveplate {2} position out of range. Waveplate position must be " +
                            "between -180 and 180. Waveplate position: {3}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            position));
                }

                throw new ArgumentException(
                    this.catalogProvider.CurrentCatalog.GetString(
                        "{0} waveplate {1} position out of range. Waveplate position must be between -180 and " +
                        "180. Waveplate position: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        position));
            }

            string command;
            string expectedResponse;

            // Example with waiting off, module 1, waveplate 0 and position -22.5: the line sent is
            // POL1:WP0 -22.50;*OPC;POL1:WP0? and the reply must be -22.50.
            if (this.waitForOperationComplete)
            {
                command = $"POL{this.indexCommandValue}:WP{waveplateIndex} {position.ToString("F2", CultureInfo.InvariantCulture)};*OPC?";
                expectedResponse = "1";
            }
            else
            {
                command = $"POL{this.indexCommandValue}:WP{waveplateIndex} {position.ToString("F2", CultureInfo.InvariantCulture)};*OPC;POL{this.indexCommandValue}:WP{waveplateIndex}?";
                expectedResponse = position.ToString("F2", CultureInfo.InvariantCulture);
            }

            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                this.parentDevice,
                command + Environment.NewLine,
                timeoutExceptionMessage);

            // The reply must match character for character; any difference throws with both the
            // expected and the received text.
            if (response != expectedResponse)
            {
                if (!this.hideModuleTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        this.parentDevice,
                        this.catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response setting module {1} waveplate {2} position. Expected: {3}. " +
                            "Received: {4}.",
                            this.parentDevice.Name,
                            this.indexCommandValue,
                            waveplateIndex,
                            expectedResponse,
                            response));
                }

                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response setting waveplate {1} position. Expected: {2}. Received: {3}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        expectedResponse,
                        response));
            }

            if (this.waitForOperationComplete)
            {
                this.waitForOperationCompleteDelegate.WaitForOperationComplete();
            }
        }
    }
}
