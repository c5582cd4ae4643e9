/*
 * Sends backreflection (BR) commands to a parent device over a shared connection and turns the
 * text replies into numbers or ReadingValue results. Five operations do real work (darking,
 * reading, querying, zeroing and setting the BR reference), and each has an async form and a
 * separately written sync form that sends the same command text and applies the same checks. Each
 * of them first calls a DeviceExceptionDelegate built from the parent device, then sends one
 * newline-terminated query. It checks the reply and raises UnexpectedDeviceResponseException with
 * a message from the current catalog when the reply doesn't fit. Apart from Dispose, which does
 * nothing, and ParseBRValue, every other interface member throws NotSupportedException.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
namespace Cybevel.Hardware.Devices.Backreflection
{
    /// <summary>
    /// Each method tagged GenerateSyncMethod has a hand-written sync counterpart further down this
    /// class with identical command strings and reply checks. When you edit one form, change the
    /// other to match, or the two will behave differently against the same device.
    /// </summary>
    [GenerateSyncMethods]
    internal class BackreflectionMeterDelegate : IBackreflectionMeter
    {
        /// <summary>
        /// This is the device named in timeout and response exceptions, and the source of the Name
        /// used in every message. This class's own Name property throws, so messages must keep
        /// reading parentDevice.Name.
        /// </summary>
        private readonly IBackreflectionMeter parentDevice;
        /// <summary>
        /// Every BR command goes through this connection as a single query that returns one
        /// response string. Nothing in this class opens, closes or disposes it.
        /// </summary>
        private readonly IConnection connection;
        /// <summary>
        /// Built once in the constructor around the parent device and the catalog provider. Every
        /// working operation calls it before any text is sent, so a check that throws stops the
        /// command from reaching the connection.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// CurrentCatalog is read each time a message is built, so timeout and error texts follow
        /// whichever catalog is current at call time, not the one current at construction.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// Only stores the references and derives the exception delegate; nothing is sent to the
        /// device here, so creating the delegate has no effect on the instrument.
        /// </summary>
        public BackreflectionMeterDelegate(IBackreflectionMeter parentDevice, IConnection connection, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
        }

        // The following methods belong to IDevice
        public List<int> Wavelengths => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        /// <summary>
        /// The identity and state properties throw instead of forwarding to the parent. Code that
        /// needs the device name must go through parentDevice, as the messages below do.
        /// </summary>
        public string Name => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        public string SerialNumber => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        public string Address => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        public bool IsInitialized => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        public int NumberOfDetectors => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        public IReadOnlyList<IModule> Detectors => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        /// <summary>
        /// Empty, so disposing the delegate leaves the connection and the parent device untouched.
        /// It is the only IDevice member here that does not throw.
        /// </summary>
        public void Dispose()
        {
        }

        public ETimeout GetTimeout()
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        public void SetTimeout(ETimeout timeout)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        // The following methods belong to IDetectorDevice
        [GenerateSyncMethod]
        public Task DarkAllDetectorsAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // General detector darking is not offered through this delegate; only the BR detector
            // can be darked, via DarkBRDetectorAsync.
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        [GenerateSyncMethod]
        public Task DarkDetectorAsync(int detector, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        [GenerateSyncMethod]
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        // The following methods belong to IDetectorDeviceWithDarking
        /// <summary>
        /// Darks out the BR meters across all instruments.
        /// </summary>
        /// <returns>Awaitable Task</returns>
        /// <exception cref="DeviceTimeoutException"></exception>
        /// <exception cref="DeviceUninitializedException"></exception>
        /// <exception cref="UnexpectedDeviceResponseException"></exception>
        [GenerateSyncMethod]
        public async Task DarkBRDetectorAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Runs before the query string is built, so an uninitialized device fails before
            // anything is written to the connection.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Execute 'DARK:BR' command as 'DARK:BR;*OPC' to ensure it's completed.
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"DARK:BR;*OPC?{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking BR detector.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            // int.TryParse here uses the current culture and default integer style. A reply of "1"
            // passes both checks, "ok" fails at this step, and "0" parses but is rejected by the
            // next check.
            if (!int.TryParse(response, out int responseInt))
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking BR detector. Expected: 1. Received: {1}.", this.parentDevice.Name, response));
            }
            // Only 1 is accepted, the value a SCPI *OPC? query returns once the preceding DARK:BR
            // has completed. Any other integer means the dark did not report completion.
            if (responseInt != 1)
            {
                // Unlike the message above, this one reports the parsed integer rather than the
                // raw reply text.
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking BR detector. Expected: 1. Received: {1}.", this.parentDevice.Name, responseInt));
            }
        }

        [GenerateSyncMethod]
        public async Task<double> GetBRReferenceAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The wavelength check comes after the initialization check, so on an uninitialized
            // device a bad wavelength is reported as the initialization error.
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"REF:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving BR reference.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            // Parsing with the invariant culture and NumberStyles.Float lets replies like "-42.50"
            // or "-4.25E1" parse on any machine locale. A comma-decimal reply such as "-42,50"
            // fails and throws below.
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double reference))
            {
                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to BR reference query. Response is not a valid number. Received: {1}.",
                                                                  this.parentDevice.Name,
                                                                  response));
            }
            return reference;
        }

        // The following methods belong to IDevice
        [GenerateSyncMethod]
        public Task InitializeAsync()
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        [GenerateSyncMethod]
        public Task<bool> PingAsync()
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <summary>
        /// Performs a reading of the BR detectors.
        /// </summary>
        /// <param name="wavelength">The wavelength to perfrom BR measurement to in nm.</param>
        /// <returns>The value read in dB.</returns>
        /// <exception cref="DeviceTimeoutException"></exception>
        /// <exception cref="DeviceUninitializedException"></exception>
        /// <exception cref="UnexpectedDeviceResponseException"></exception>
        /// <exception cref="DeviceInvalidOperationException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ArgumentException">The BR referenced is out of range.</exception>
        [GenerateSyncMethod]
        public async Task<ReadingValue> ReadBRAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            // The query is READ:BR? followed by the wavelength; for 1310 the text sent is
            // "READ:BR? 1310" plus a newline.
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"READ:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading BR.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            try
            {
                // ParseBRValue maps "--" to NaN and a "<" marker to OutOfLowerRange. Only a reply
                // that is neither of those nor a number throws.
                return ParseBRValue(response);
            }
            catch (UnexpectedDeviceResponseException)
            {
                // The parser's exception names this delegate as the device. It is replaced here
                // with one naming the parent device and quoting the full raw reply, so callers
                // always see the parent in the error.
                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to read BR query. Response is not a valid number. Received: {1}.",
                                                                  this.parentDevice.Name,
                                                                  response));
            }
        }

        /// <summary>
        /// Reference backreflection wavelengths to zero.
        /// </summary>
        /// <param name="wavelength">The wavelength to perfrom BR measurement to in nm.</param>
        /// <returns>The assiocated reference value.</returns>
        /// <exception cref="DeviceTimeoutException"></exception>
        /// <exception cref="DeviceUninitializedException"></exception>
        /// <exception cref="UnexpectedDeviceResponseException"></exception>
        /// <exception cref="DeviceInvalidOperationException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ArgumentException">The BR referenced is out of range.</exception>
        [GenerateSyncMethod]
        public async Task<double> ReferenceBRAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            // For wavelength 1310 the text sent is "REF:BR 1310;*OPC;REF:BR? 1310". This zeroes
            // the reference and then queries it in one message. *OPC without a question mark
            // returns nothing, so the single reply is the stored reference from REF:BR?.
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"REF:BR {wavelength};*OPC;REF:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out referencing BR zero.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            // Same invariant, Float-style parsing as GetBRReferenceAsync. Only the wording of the
            // error differs, so a caller can tell a failed zeroing from a failed plain query.
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double reference))
            {
                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response performing BR zero reference. Response to BR reference query is not a valid number. Received: {1}.",
                                                                  this.parentDevice.Name,
                                                                  response));
            }
            return reference;
        }

        [GenerateSyncMethod]
        public Task RefreshAsync()
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        [GenerateSyncMethod]
        public Task ResetAsync()
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <summary>
        /// Sets the value that will be referenced against when BR measurement is queried.
        /// </summary>
        /// <param name="wavelength">The wavelength to set the BR absolute offset for in nm.</param>
        /// <param name="reference">The reference value in dB, to set the BR measurements to.</param>
        /// <returns>Awaitable Task</returns>
        /// <exception cref="DeviceTimeoutException"></exception>
        /// <exception cref="DeviceUninitializedException"></exception>
        /// <exception cref="UnexpectedDeviceResponseException"></exception>
        /// <exception cref="DeviceInvalidOperationException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        [GenerateSyncMethod]
        public async Task SetBRReferenceAsync(int wavelength, double reference, System.Threading.CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            // The reference is formatted with F2 and the invariant culture. For wavelength 1550
            // and reference -12.3, the text sent is "REF:BR 1550,-12.30;*OPC;REF:BR? 1550", so the
            // value is set and then read back in the same query.
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"REF:BR {wavelength},{reference.ToString("F2", CultureInfo.InvariantCulture)};*OPC;REF:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting BR reference.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            // The read-back must match the F2 text that was sent, e.g. "5.00".
            if (response != reference.ToString("F2", CultureInfo.InvariantCulture))
            {
                // The check compares text, not numbers. A read-back of "-12.3" for a sent "-12.30"
                // is rejected even though the values are equal, and the message shows the expected
                // F2 text next to the reply.
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting BR reference. Expected: {1}. Received: {2}.", this.parentDevice.Name, reference.ToString("F2", CultureInfo.InvariantCulture), response));
            }
        }

        /// <summary>
        /// Raw command access throws, so arbitrary commands cannot be sent through the delegate.
        /// Only the fixed BR command strings in this class reach the connection.
        /// </summary>
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        [GenerateSyncMethod]
        public Task WriteAsync(string command, System.Threading.CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        [GenerateSyncMethod]
        public Task<string> ReadAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <summary>
        /// Lifecycle calls are not handled here; initializing and uninitializing go through the
        /// parent device, which the initialization checks run against.
        /// </summary>
        public void Uninitialize()
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <summary>
        /// Parses the BR format into a double.
        /// </summary>
        /// <param name="br">A string that was returned from a READ:BR? query.</param>
        /// <returns>The parsed BR value.</returns>
        /// <exception cref="UnexpectedDeviceResponseException"></exception>
        public ReadingValue ParseBRValue(string br)
        {
            // Assigned on every branch below, so the method either returns a value or throws.
            ReadingValue brValue;
            bool outOfLowerRange = false;
            // An exact match with no trimming. "--" becomes NaN with range status None and skips
            // parsing, while " --" falls through to the parser and throws.
            if (br == "--")
            {
                brValue = new ReadingValue(value: Double.NaN, rangeStatus: ERangeStatus.None);
            }
            else
            {
                // The marker is found anywhere in the string, but Trim('<') below removes it only
                // at either end. "<-70.5" parses to -70.5, while "-7<0.5" sets the flag but then
                // fails to parse and throws.
                if (br.Contains("<"))
                {
                    outOfLowerRange = true;
                }
                // The number after the marker is kept as the value. NumberStyles.Float with the
                // invariant culture accepts a sign, a decimal point, an exponent and surrounding
                // whitespace.
                if (!double.TryParse(br.Trim('<'), NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedbr))
                {
                    // The device argument here is this delegate rather than the parent. ReadBR and
                    // ReadBRAsync catch this exception and rethrow one naming the parent.
                    throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading BR. Expected: a number. Received: {1}.", this.parentDevice.Name, br));
                }

                if (outOfLowerRange)
                {
                    // Trace for "<-70.5": the flag is set, the parsed value is -70.5, and the
                    // result is (-70.5, OutOfLowerRange).
                    brValue = new ReadingValue(value: parsedbr, rangeStatus: ERangeStatus.OutOfLowerRange);
                }
                else
                {
                    // Trace for "-45.2": there is no marker, so the result is (-45.2, InRange).
                    brValue = new ReadingValue(value: parsedbr, rangeStatus: ERangeStatus.InRange);
                }
            }
            return brValue;
        }

        /// <inheritdoc/>
        public void DarkAllDetectors()
        {
            // The sync detector operations throw just like their async forms above.
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public void DarkDetector(int detector)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public EDarkState GetDetectorDarkState(int detector)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public void DarkBRDetector()
        {
            // The sync forms take no cancellation token and pass none to the connection. Otherwise
            // the command, the reply checks and the messages match DarkBRDetectorAsync.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Execute 'DARK:BR' command as 'DARK:BR;*OPC' to ensure it's completed.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                                    device: this.parentDevice,
                                    message: $"DARK:BR;*OPC?{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking BR detector.", this.parentDevice.Name));
            // Same two-step check as the async form: the reply must parse as an integer and then
            // equal 1.
            if (!int.TryParse(response, out int responseInt))
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking BR detector. Expected: 1. Received: {1}.", this.parentDevice.Name, response));
            }
            if (responseInt != 1)
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking BR detector. Expected: 1. Received: {1}.", this.parentDevice.Name, responseInt));
            }
        }

        /// <inheritdoc/>
        public double GetBRReference(int wavelength)
        {
            // Same checks and order as GetBRReferenceAsync.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            // The query is REF:BR? with the wavelength, and it only reads the stored reference
            // without changing it.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                                    device: this.parentDevice,
                                    message: $"REF:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving BR reference.", this.parentDevice.Name));
            // Invariant culture and Float style, matching the async form, so both forms accept and
            // reject the same replies.
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double reference))
            {
                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to BR reference query. Response is not a valid number. Received: {1}.",
                                                                  this.parentDevice.Name,
                                                                  response));
            }
            return reference;
        }

        /// <inheritdoc/>
        public void Initialize()
        {
            // Initialization is not handled here; the initialization checks in the working methods
            // run against the parent device.
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public bool Ping()
        {
            // Ping throws like its async form.
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public ReadingValue ReadBR(int wavelength)
        {
            // Same flow as ReadBRAsync: check, query, parse, then rewrap any parse failure.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                                    device: this.parentDevice,
                                    message: $"READ:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading BR.", this.parentDevice.Name));
            try
            {
                // A "--" reply returns NaN with range status None and does not throw.
                return ParseBRValue(response);
            }
            catch (UnexpectedDeviceResponseException)
            {
                // Replaces the parser's exception with one naming the parent device and quoting
                // the raw reply.
                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to read BR query. Response is not a valid number. Received: {1}.",
                                                                  this.parentDevice.Name,
                                                                  response));
            }
        }

        /// <inheritdoc/>
        public double ReferenceBR(int wavelength)
        {
            // Same checks and order as ReferenceBRAsync.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            // The same chained command as the async form, so the reply is the stored reference
            // after zeroing.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                                    device: this.parentDevice,
                                    message: $"REF:BR {wavelength};*OPC;REF:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out referencing BR zero.", this.parentDevice.Name));
            // Invariant, Float-style parse; the message wording matches the async form.
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double reference))
            {
                throw new UnexpectedDeviceResponseException(
                    this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response performing BR zero reference. Response to BR reference query is not a valid number. Received: {1}.",
                                                                  this.parentDevice.Name,
                                                                  response));
            }
            return reference;
        }

        /// <inheritdoc/>
        public void Refresh()
        {
            // Refresh and Reset throw here, as their async forms do.
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public void Reset()
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public void SetBRReference(int wavelength, double reference)
        {
            // Sync twin of SetBRReferenceAsync with the same F2 send format and F2 read-back
            // comparison.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Runs after the initialization check, the same order as the async form.
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            // The same F2 text is built here, for the command and again for the comparison and the
            // error message. Any change to the format has to be made in all three places and in
            // the async form.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                                    device: this.parentDevice,
                                    message: $"REF:BR {wavelength},{reference.ToString("F2", CultureInfo.InvariantCulture)};*OPC;REF:BR? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting BR reference.", this.parentDevice.Name));
            // An ordinal string comparison against the F2 text sent. A reply in any other numeric
            // format fails, even when it equals the reference numerically.
            if (response != reference.ToString("F2", CultureInfo.InvariantCulture))
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting BR reference. Expected: {1}. Received: {2}.", this.parentDevice.Name, reference.ToString("F2", CultureInfo.InvariantCulture), response));
            }
        }

        /// <inheritdoc/>
        public string Query(string command)
        {
            // Raw command access throws in the sync forms as well, so only the BR command strings
            // above reach the connection.
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public void Write(string command)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }

        /// <inheritdoc/>
        public string Read()
        {
            // Read throws like ReadAsync, so no reply can be read from the connection outside the
            // BR operations above.
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }
    }
}
