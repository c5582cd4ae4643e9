using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Hardware.Generators.Attributes;

using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Exceptions;

#nullable enable
namespace Cybevel.Hardware.Devices.Modular.Modules.Power
{
    /// <summary>
    /// Represents a power meter module delegate. A power meter module delegate delegates all IPowerMeterModule interface calls to a backing IPowerMeterModule instance that is assumed to also be a child of the IModuleController parent device that was passed to the constructor.
    /// </summary>
    [GenerateSyncMethods]
    internal partial class PowerMeterModuleDelegate : IPowerMeterModule
    {
        #region Protected and Private Fields
        /// <summary>
        /// Device name for error texts. It is also the owner passed to the query helpers and
        /// exception delegates.
        /// </summary>
        private readonly IDevice parentDevice;
        /// <summary>
        /// Backing module that supplies Index, limits, gain ranges and wavelength bounds. This
        /// delegate's own versions of those members throw NotSupportedException.
        /// </summary>
        private readonly IPowerMeterModule parentModule;
        /// <summary>
        /// The command link. Every method sends one combined command line through it.
        /// </summary>
        private readonly IConnection connection;

        private readonly AutoGainRangeModeStateConverter autoGainRangeModeStateConverter;
        private readonly ReadingModeConverter readingModeConverter;
        private readonly ResolutionConverter resolutionConverter;
        /// <summary>
        /// Selects "detector" or "module" wording in every timeout and error message.
        /// </summary>
        private readonly bool useDetectorTerminology;
        private readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// Checks the replies for the dark command and the dark state.
        /// </summary>
        private readonly ResponseValidator responseValidator;

        /// <summary>
        /// Shared with the operation-complete waiter so that both raise errors the same way.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;
        #endregion

        /// <summary>
        /// Constructs a PowerMeterModuleDelegate.
        /// </summary>
        /// <param name="parentDevice">The parent device.</param>
        /// <param name="parentModule">The parent power meter module.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="useDetectorTerminology">Whether to use detector terminology.</param>
        /// <param name="catalogProvider">The catalog provider.</param>
        public PowerMeterModuleDelegate(IModuleController parentDevice, IPowerMeterModule parentModule, IConnection connection, bool useDetectorTerminology, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.parentModule = parentModule;
            this.connection = connection;
            this.useDetectorTerminology = useDetectorTerminology;
            this.catalogProvider = catalogProvider;

            // The converters map between the enums and the device's command text, in both
            // directions.
            autoGainRangeModeStateConverter = new AutoGainRangeModeStateConverter();
            readingModeConverter = new ReadingModeConverter();
            resolutionConverter = new ResolutionConverter();

            // The validator gets the same catalog provider, so its messages are translated like
            // the rest.
            responseValidator = new ResponseValidator(catalogProvider);

            // This must be built before the waiter below, which takes it as an argument.
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            // Uses the same parent device, connection and catalog provider as this delegate, so
            // its errors name the same device.
            waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(parentDevice, connection, deviceExceptionDelegate, catalogProvider);
        }

        #region IPowerMeterModule Implementation
        /// <summary>
        /// Not supported.
        /// </summary>
        public double MinimumAveragingTime => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <summary>
        /// Not supported.
        /// </summary>
        public double MaximumAveragingTime => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <summary>
        /// Not supported.
        /// </summary>
        public int Index => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <summary>
        /// Not supported.
        /// </summary>
        public int MinimumWavelength => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <summary>
        /// Not supported.
        /// </summary>
        public int MaximumWavelength => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <summary>
        /// Not supported.
        /// </summary>
        public IReadOnlyList<GainRange> GainRanges => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <summary>
        /// Gets the auto gain range mode state of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The auto gain range mode state.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with the expected auto gain range mode state.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task<EAutoGainRangeModeState> GetAutoGainRangeModeStateAsync(CancellationToken cancellationToken = default)
        {
            // The timeout text is chosen up front and passed to the query, so a timeout reports
            // "detector" or "module" to match useDetectorTerminology.
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} auto gain range mode state.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} auto gain range mode state.", parentDevice.Name, parentModule.Index);

            // This throws before any command is sent when the delegate is not initialized. The
            // timeout text built above is only used by the query.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Range:Auto?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            // Surrounding or embedded double quotes are removed before parsing, so a quoted reply
            // such as "1" is handled like 1.
            responseMessage = responseMessage.Replace("\"", "");

            try
            {
                // The converter throws ArgumentException for text it does not recognise. That is
                // turned into an UnexpectedDeviceResponseException carrying the stripped reply.
                return autoGainRangeModeStateConverter.ToEnum(responseMessage);
            }
            catch(ArgumentException)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} auto gain range mode state query. Expected: 0 or 1. Received: {2}", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} auto gain range mode state query. Expected: 0 or 1. Received: {2}", parentDevice.Name, parentModule.Index, responseMessage));
            }
        }

        /// <summary>
        /// Gets the averaging time of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The averaging time.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid averaging time.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task<double> GetAveragingTimeAsync(CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} averaging time.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} averaging time.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Atime?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            responseMessage = responseMessage.Replace("\"", "");

            // A valid reply is a number and a unit separated by one space, such as "2.5 ms", which
            // splits into ["2.5", "ms"]. A reply with no space, or with extra spaces, yields a
            // different count and is rejected below.
            var splitResponseMessage = responseMessage.Split(' ');

            // Only the token count is tested here. The unit token's text is not compared with
            // "ms".
            if(splitResponseMessage.Length != 2) // Should be "# ms" if MS is the unit of measure.
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} averaging time query. Response does not match the \"# ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} averaging time query. Response does not match the \"# ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // This parses with NumberStyles.Float and the invariant culture, so values like "2.5"
            // and "1E1" are accepted regardless of the host culture.
            var isAveragingTimeParseSuccessful = double.TryParse(splitResponseMessage[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double averagingTime);

            if(!isAveragingTimeParseSuccessful)
            {
                if(useDetectorTerminology)
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} averaging time query. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                    else
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} averaging time query. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // The limits come from parentModule, never from this delegate, because this delegate's
            // own MinimumAveragingTime and MaximumAveragingTime throw NotSupportedException. A
            // parsed value outside the backing module's range is treated as a bad reply, not
            // clamped.
            if(averagingTime < parentModule.MinimumAveragingTime || averagingTime > parentModule.MaximumAveragingTime)
            {
                if(useDetectorTerminology)
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} averaging time query. Response is not a valid averaging time. Expected: Value between {2} and {3}. Received: {4}.", parentDevice.Name, parentModule.Index, parentModule.MinimumAveragingTime, parentModule.MaximumAveragingTime, averagingTime));
                    else
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} averaging time query. Response is not a valid averaging time. Expected: Value between {2} and {3}. Received: {4}.", parentDevice.Name, parentModule.Index, parentModule.MinimumAveragingTime, parentModule.MaximumAveragingTime, averagingTime));
            }

            // The value is returned as parsed, in the unit the device reported, without any
            // conversion.
            return averagingTime;
        }

        /// <summary>
        /// Get the gain range of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The gain range.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid gain range.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task<GainRange> GetGainRangeAsync(CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} gain range.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} gain range.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Power:Range?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            responseMessage = responseMessage.Replace("\"", "");

            // The invariant culture is used so the parse does not depend on the host's number
            // format. A reply that does not fit an int fails here rather than at the lookup.
            var isQueriedGainRangeValueParseSuccessful = int.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out int queriedGainRangeValue);

            if(!isQueriedGainRangeValueParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} gain range query. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} gain range query. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // This builds the list of valid upper limits for the error text. With upper limits 1,
            // 10 and 100 it reads "1, 10, or 100". parentModule.GainRanges must hold at least one
            // entry, because the last element is read by index.
            string expectedUpperLimits = string.Join(", ", parentModule.GainRanges.Take(parentModule.GainRanges.Count - 1).Select(moduleGainRange => moduleGainRange.UpperLimit)) +
                                         ", or " + parentModule.GainRanges[parentModule.GainRanges.Count - 1].UpperLimit.ToString();

            // The reply maps to a GainRange only by an exact UpperLimit match. When two ranges
            // share an upper limit, the first in list order is returned.
            var gainRange = parentModule.GainRanges.FirstOrDefault(moduleGainRange => moduleGainRange.UpperLimit == queriedGainRangeValue);

            if(gainRange is null)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} gain range query. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, expectedUpperLimits, queriedGainRangeValue));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} gain range query. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, expectedUpperLimits, queriedGainRangeValue));
            }

            // Non-null here, because the null case threw above.
            return gainRange;
        }

        /// <summary>
        /// Gets the insertion loss reference of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The IL reference.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid IL reference.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(CancellationToken cancellationToken = default)
        {
            // Passing null keeps the module's current wavelength, and no wavelength command is
            // sent.
            return InternalGetILReferenceAsync(null, cancellationToken);
        }

        /// <summary>
        /// Gets the insertion loss reference of the power meter module at a specified wavelength.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="wavelength">The wavelength in nanometers.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The IL reference.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid IL reference.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // The wavelength given is validated and then written to the module before the
            // reference is read.
            return InternalGetILReferenceAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// This is shared by both GetILReferenceAsync overloads. A null wavelength skips both the
        /// wavelength check and the wavelength command.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<double> InternalGetILReferenceAsync(int? wavelength, CancellationToken cancellationToken)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} IL reference.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} IL reference.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string responseMessage;

            if(wavelength != null)
            {
                // The wavelength is validated against the backing module before any command is
                // sent, so an out-of-range value changes nothing on the device.
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);

                // The wavelength is written, "*OPC" orders it before the query, and the reference
                // is read in one line. The reference returned is the one for the new wavelength.
                // The wavelength stays changed after the call.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;:Sense{parentModule.Index}:Reference?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }
            else
            {
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Reference?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }

            responseMessage = responseMessage.Replace("\"", "");

            // The reference is parsed with the invariant culture. Any non-numeric reply, including
            // an empty one, throws.
            var isReferenceParseSuccessful = double.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double reference);

            if(!isReferenceParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} IL reference query. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} IL reference query. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            return reference;
        }

        /// <summary>
        /// Gets the reading mode of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The reading mode.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading mode.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task<EReadingMode> GetReadingModeAsync(CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} reading mode.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} reading mode.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Mode?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            responseMessage = responseMessage.Replace("\"", "");

            try
            {
                // An unrecognised mode string from the converter becomes an
                // UnexpectedDeviceResponseException that lists the reply received.
                return readingModeConverter.ToEnum(responseMessage);
            }
            catch (ArgumentException)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} reading mode query. Expected: dBm, watt, or dB. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} reading mode query. Expected: dBm, watt, or dB. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }
        }

        /// <summary>
        /// Gets the resolution of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The resolution.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading mode.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task<EResolution> GetResolutionAsync(CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} resolution.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} resolution.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Resolution?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            responseMessage = responseMessage.Replace("\"", "");

            try
            {
                // An unrecognised resolution string becomes an UnexpectedDeviceResponseException
                // that lists the reply received.
                return resolutionConverter.ToEnum(responseMessage);
            }
            catch (ArgumentException)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} resolution query. Expected: 1, 2, or 3. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} resolution query. Expected: 1, 2, or 3. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        [GenerateSyncMethod]
        public Task<int> GetWavelengthAsync(CancellationToken cancellationToken = default)
        {
            // The wavelength cannot be read through the delegate. Callers must use the backing
            // module.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <summary>
        /// Reads the power of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The power reading.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid power reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadAsync(CancellationToken cancellationToken = default)
        {
            // With no wavelength, the reading uses the module's current wavelength and reading
            // mode.
            return InternalReadAsync(null, cancellationToken);
        }

        /// <summary>
        /// Reads the power of the power meter module at a specified wavelength.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="wavelength">The wavelength in nanometers.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The power reading.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid power reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // This writes the wavelength to the module before reading, and the change persists.
            return InternalReadAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// This is shared by both ReadAsync overloads. Unlike the ReadIL and ReadPower variants, it
        /// does not change the reading mode.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<double> InternalReadAsync(int? wavelength, CancellationToken cancellationToken)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} reading.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} reading.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string responseMessage;

            if(wavelength != null)
            {
                // The local wavelength check runs before the combined set-and-read command is
                // sent.
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);

                // The wavelength change and the power query go out as one line, with "*OPC"
                // between them, so the reading reflects the new wavelength. The wavelength stays
                // set afterwards.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;:Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }
            else
            {
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }

            responseMessage = responseMessage.Replace("\"", "");

            // The reply is parsed in whatever unit the module's current reading mode uses, because
            // this overload does not set the mode.
            var isPowerParseSuccessful = double.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double power);

            if(!isPowerParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read detector {1} query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read module {1} query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            return power;
        }

        /// <summary>
        /// Reads the IL value of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The IL reading.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(CancellationToken cancellationToken = default)
        {
            // Null means the current wavelength, but the reading mode is still forced to dB.
            return InternalReadILAsync(null, cancellationToken);
        }

        /// <summary>
        /// Reads the IL value of the power meter module at a specified wavelength.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="wavelength">The wavelength in nanometers.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The IL reading.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // The wavelength and the dB mode both persist after this call.
            return InternalReadILAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// This is shared by both ReadILAsync overloads. It always switches the reading mode to dB
        /// before reading.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<double> InternalReadILAsync(int? wavelength, CancellationToken cancellationToken)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading detector {1} IL.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading module {1} IL.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string responseMessage;

            if(wavelength != null)
            {
                // The wavelength check runs before the mode is switched, so a rejected wavelength
                // leaves the reading mode untouched.
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);

                // This sends ":Sense{i}:Mode dB" before the power query, so the reply is in dB. The
                // module is left in dB mode afterwards, and a later plain ReadAsync returns dB
                // until the mode is changed again.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;:Sense{parentModule.Index}:Mode dB;:Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }
            else
            {
                // The no-wavelength variant also switches the mode to dB first, so both overloads
                // leave the module in dB.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Mode dB;:Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }

            responseMessage = responseMessage.Replace("\"", "");

            // The number is in dB because the mode was set in the same command line.
            var isReadingParseSuccessful = double.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double reading);

            if(!isReadingParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read detector {1} IL query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read module {1} IL query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            return reading;
        }

        /// <summary>
        /// Reads the power value of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The power reading.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(CancellationToken cancellationToken = default)
        {
            // Null means the current wavelength, but the mode is still forced to dBm.
            return InternalReadPowerAsync(null, cancellationToken);
        }

        /// <summary>
        /// Reads the power value of the power meter module at a specified wavelength.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="wavelength">The wavelength in nanometers.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The power reading.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // The wavelength and the dBm mode both persist after this call.
            return InternalReadPowerAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// This is shared by both ReadPowerAsync overloads. It always switches the reading mode to
        /// dBm before reading.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<double> InternalReadPowerAsync(int? wavelength, CancellationToken cancellationToken)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading detector {1} power.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading module {1} power.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string responseMessage;

            if(wavelength != null)
            {
                // This is validated locally first; on failure, neither the wavelength nor the mode
                // is changed.
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);

                // This forces dBm mode before the power query, so the result is in dBm. The mode
                // stays dBm after the call.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;:Sense{parentModule.Index}:Mode dbm;:Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }
            else
            {
                // The mode is switched to dBm without changing the wavelength, and the module
                // keeps whatever wavelength it already had.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Mode dbm;:Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }

            responseMessage = responseMessage.Replace("\"", "");

            // The number is in dBm because the mode was set in the same command line.
            var isReadingParseSuccessful = double.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double reading);

            if(!isReadingParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read detector {1} power query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read module {1} power query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            return reading;
        }

        /// <summary>
        /// Reads the watts value of the power meter module.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The power reading in watts.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(CancellationToken cancellationToken = default)
        {
            // Null means the current wavelength, but the mode is still forced to watt.
            return InternalReadPowerInWattsAsync(null, cancellationToken);
        }

        /// <summary>
        /// Reads the watts value of the power meter module at a specified wavelength.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="wavelength">The wavelength in nanometers.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The power reading in watts.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // The wavelength and the watt mode both persist after this call.
            return InternalReadPowerInWattsAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// This is shared by both ReadPowerInWattsAsync overloads. It always switches the reading
        /// mode to watt before reading.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<double> InternalReadPowerInWattsAsync(int? wavelength, CancellationToken cancellationToken)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading detector {1} power in watts.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading module {1} power in watts.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string responseMessage;

            if(wavelength != null)
            {
                // This is validated locally first; on failure, neither the wavelength nor the mode
                // is changed.
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);

                // This forces watt mode before the power query, so the result is in watts. The
                // mode stays watt after the call.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;:Sense{parentModule.Index}:Mode watt;:Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }
            else
            {
                // The mode is switched to watt without changing the wavelength, and the module
                // keeps its current wavelength.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Mode watt;:Sense{parentModule.Index}:Power?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }

            responseMessage = responseMessage.Replace("\"", "");

            // The number is in watts because the mode was set in the same command line.
            var isReadingParseSuccessful = double.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double reading);

            if(!isReadingParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read detector {1} power in watts query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("{0} response to read module {1} power in watts query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            return reading;
        }

        /// <summary>
        /// Sets the IL reference of the power meter module to that of the module's current measurement.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The new IL reference.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(CancellationToken cancellationToken = default)
        {
            // The reference is captured at the module's current wavelength.
            return InternalReferenceILAsync(null, cancellationToken);
        }

        /// <summary>
        /// Sets the IL reference of the power meter module at a specific wavelength to that of the module's current measurement.<br />
        ///
        /// Feature: Power Meter Module
        /// </summary>
        /// <param name="wavelength">The wavelength in nanometers.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The new IL reference.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid reading.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // The wavelength is changed first, then the reference is captured at it.
            return InternalReferenceILAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// This is shared by both ReferenceILAsync overloads. It captures a new reference and
        /// returns the value the device then reports.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<double> InternalReferenceILAsync(int? wavelength, CancellationToken cancellationToken)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out referencing detector {1} IL.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out referencing module {1} IL.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string responseMessage;

            if(wavelength != null)
            {
                // This is validated locally first, so no reference is captured at a rejected
                // wavelength.
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);

                // ":Reference" without a value makes the device take its current measurement as
                // the reference. The query after "*OPC" returns the newly stored value, which is
                // what this method returns.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;:Sense{parentModule.Index}:Reference;*OPC;:Sense{parentModule.Index}:Reference?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }
            else
            {
                // This references at the module's current wavelength. Otherwise it is the same
                // capture-then-read sequence.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Reference;*OPC;:Sense{parentModule.Index}:Reference?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }

            // Quotes are removed before parsing the captured reference.
            responseMessage = responseMessage.Replace("\"", "");

            // The parse uses the invariant culture. A non-numeric reply means the capture cannot
            // be confirmed, and it throws.
            var isReferenceParseSuccessful = double.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double reference);

            if(!isReferenceParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response performing detector {1} IL reference. Response to detector {1} IL reference query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response performing module {1} IL reference. Response to module {1} IL reference query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            return reference;
        }
        
        /// <summary>
        /// Sets the averaging time of the power meter module.<br />
        ///
        /// Feature: Power Meter Module<br />
        /// </summary>
        /// <param name="averagingTime">The averaging time in milliseconds. Value must be between MinimumAveragingTime and MaximumAveragingTime.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the averaging time is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid averaging time.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task SetAveragingTimeAsync(double averagingTime, CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting detector {1} averaging time.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} averaging time.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The range is checked locally before anything is sent, so an out-of-range value never
            // reaches the device.
            deviceExceptionDelegate.ThrowExceptionIfModuleAveragingTimeOutOfRange(parentModule, averagingTime, useDetectorTerminology);

            // The value is sent with the invariant culture and an "MS" unit suffix, then read back
            // in the same line. For example, 2.5 is sent as ":ATime 2.5MS".
            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:ATime {averagingTime.ToString(CultureInfo.InvariantCulture)}MS;*OPC;:Sense{parentModule.Index}:ATime?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            // Quotes are removed before the reply is split on the space.
            responseMessage = responseMessage.Replace("\"", "");

            // This uses the same "number space unit" split as GetAveragingTimeAsync. Only the
            // numeric part is parsed, and the unit text is not checked.
            var splitResponseMessage = responseMessage.Split(' ');

            if(splitResponseMessage.Length != 2) // Should be "# ms" if MS is the unit of measure.
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} averaging time. Response does not match the \"# ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} averaging time. Response does not match the \"# ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // Only the token before the space is parsed. An empty token fails the parse and
            // throws.
            var isAveragingTimeParseSuccessful = double.TryParse(splitResponseMessage[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double queriedAveragingTime);

            if(!isAveragingTimeParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} averaging time. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} averaging time. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // The read-back is range-checked against the backing module before it is compared with
            // the request. An out-of-range echo gets its own error message.
            if(queriedAveragingTime < parentModule.MinimumAveragingTime || queriedAveragingTime > parentModule.MaximumAveragingTime)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} averaging time. Response is not a valid averaging time. Expected: Value between {2} and {3}. Received: {4}.", parentDevice.Name, parentModule.Index, parentModule.MinimumAveragingTime, parentModule.MaximumAveragingTime, queriedAveragingTime));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} averaging time. Response is not a valid averaging time. Expected: Value between {2} and {3}. Received: {4}.", parentDevice.Name, parentModule.Index, parentModule.MinimumAveragingTime, parentModule.MaximumAveragingTime, queriedAveragingTime));
            }

            // The requested and echoed averaging times are compared as two-decimal invariant
            // strings, so the device may round finer values. For example, 10.004 and an echo of 10
            // both give "10.00" and pass, but 10.006 gives "10.01" against "10.00" and throws.
            if(averagingTime.ToString("F2", CultureInfo.InvariantCulture) != queriedAveragingTime.ToString("F2", CultureInfo.InvariantCulture))
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} averaging time. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, averagingTime.ToString("F2", CultureInfo.InvariantCulture), queriedAveragingTime.ToString("F2", CultureInfo.InvariantCulture)));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} averaging time. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, averagingTime.ToString("F2", CultureInfo.InvariantCulture), queriedAveragingTime.ToString("F2", CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Sets the gain range of the power meter module.<br />
        ///
        /// Feature: Power Meter Module<br />
        /// </summary>
        /// <param name="gainRange">The gain range.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the gain range is not supported by the module.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with the expected gain range.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task SetGainRangeAsync(GainRange gainRange, CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting detector {1} gain range.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} gain range.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // An unsupported gain range is rejected before any command is sent, so auto ranging is
            // not switched off on failure here.
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedGainRangeForModule(parentModule, gainRange, useDetectorTerminology);

            // Auto ranging is switched off before the fixed range is written, in the same command
            // line. With auto still on, the device could pick its own range and the read-back
            // would not match.
            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Range:Auto 0;:Sense{parentModule.Index}:Power:Range {gainRange.UpperLimit};*OPC;:Sense{parentModule.Index}:Power:Range?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            responseMessage = responseMessage.Replace("\"", "");

            // The parse uses the invariant culture with Float styles, and the result must then
            // equal the requested upper limit.
            var isQueriedGainRangeValueParseSuccessful = int.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out int queriedGainRangeValue);

            if(!isQueriedGainRangeValueParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} gain range. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} gain range. Response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // The read-back must equal the requested UpperLimit exactly. A device that snaps to a
            // neighbouring range makes this throw even though the write was accepted.
            if(queriedGainRangeValue != gainRange.UpperLimit)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} gain range. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, gainRange.UpperLimit, queriedGainRangeValue));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} gain range. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, gainRange.UpperLimit, queriedGainRangeValue));
            }
        }

        /// <summary>
        /// Sets the IL reference of the power meter module.<br />
        ///
        /// Feature: Power Meter Module<br />
        /// </summary>
        /// <param name="reference">The IL reference. Value must be between -100.00 and 100.00.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid IL reference.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(double reference, CancellationToken cancellationToken = default)
        {
            // The reference is written at the module's current wavelength.
            return InternalSetILReferenceAsync(null, reference, cancellationToken);
        }

        /// <summary>
        /// Sets the IL reference of the power meter module at a particular wavelength.<br />
        ///
        /// Feature: Power Meter Module<br />
        /// </summary>
        /// <param name="wavelength">The wavelength in nanometers.</param>
        /// <param name="reference">The IL reference. Value must be between -100.00 and 100.00.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="DeviceOutOfRangeException">If the module wavelength is out of range.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with a valid IL reference.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            // The wavelength is changed first and stays changed after the reference is written.
            return InternalSetILReferenceAsync(wavelength, reference, cancellationToken);
        }

        /// <summary>
        /// This is shared by both SetILReferenceAsync overloads. It writes the reference and then
        /// requires an exact echo.
        /// </summary>
        [GenerateSyncMethod]
        private async Task InternalSetILReferenceAsync(int? wavelength, double reference, CancellationToken cancellationToken)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting detector {1} IL reference.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} IL reference.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string responseMessage;

            if(wavelength != null)
            {
                // This is validated locally first, so no reference is written at a rejected
                // wavelength.
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);

                // The new reference is written after the wavelength change, then read back. Each
                // step is ordered by "*OPC" so the read-back sees the written value.
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;:Sense{parentModule.Index}:Reference {reference.ToString(CultureInfo.InvariantCulture)};*OPC;:Sense{parentModule.Index}:Reference?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }
            else
            {
                // The reference is formatted with the invariant culture so the decimal separator
                // is always a dot, whatever the host culture. For example, -3.25 is sent as
                // "-3.25".
                responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Reference {reference.ToString(CultureInfo.InvariantCulture)};*OPC;:Sense{parentModule.Index}:Reference?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);
            }

            // Quotes are removed before parsing the echoed reference.
            responseMessage = responseMessage.Replace("\"", "");

            // A non-numeric read-back throws before the exact-equality check below.
            var isReferenceParseSuccessful = double.TryParse(responseMessage, NumberStyles.Float, CultureInfo.InvariantCulture, out double queriedReference);

            if(!isReferenceParseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} IL reference. Response to detector {1} IL reference query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} IL reference. Response to module {1} IL reference query is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // The echoed reference is compared with exact double equality. The value parsed from
            // the reply must round-trip to the same double that was sent, or the set is reported
            // as failed.
            if(queriedReference != reference)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} IL reference. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, reference, queriedReference));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} IL reference. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, reference, queriedReference));
            }
        }

        /// <summary>
        /// Sets the reading mode of the power meter module.<br />
        ///
        /// Feature: Power Meter Module<br />
        /// </summary>
        /// <param name="readingMode">The reading mode.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with the expected reading mode.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task SetReadingModeAsync(EReadingMode readingMode, CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting detector {1} reading mode.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} reading mode.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // The converter's text is both sent and used as the expected echo. The device must
            // return exactly that string once quotes are removed.
            string readingModeCommandValue = readingModeConverter.ToString(readingMode);

            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Mode {readingModeCommandValue};*OPC;:Sense{parentModule.Index}:Mode?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            // Quotes are removed before the exact comparison, so a quoted echo can still match.
            responseMessage = responseMessage.Replace("\"", "");
            // The comparison is ordinal and case-sensitive, so an echo that differs only in letter
            // case is treated as a failure.
            if(responseMessage != readingModeCommandValue)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} reading mode. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, readingModeCommandValue, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} reading mode. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, readingModeCommandValue, responseMessage));
            }
        }

        /// <summary>
        /// Sets the resolution of the power meter module.<br />
        ///
        /// Feature: Power Meter Module<br />
        /// </summary>
        /// <param name="resolution">The resolution.</param>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with the expected resolution.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task SetResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting detector {1} resolution.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} resolution.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // The same converter string is sent and expected back verbatim.
            string resolutionCommandValue = resolutionConverter.ToString(resolution);

            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Resolution {resolutionCommandValue};*OPC;:Sense{parentModule.Index}:Resolution?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            // Quotes are removed before the exact comparison, so a quoted echo can still match.
            responseMessage = responseMessage.Replace("\"", "");
            // This is an exact, case-sensitive comparison against the string that was sent.
            if(responseMessage != resolutionCommandValue)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} resolution. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, resolutionCommandValue, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} resolution. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, resolutionCommandValue, responseMessage));
            }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="wavelength"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        [GenerateSyncMethod]
        public Task SetWavelengthAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // Only the wavelength-taking overloads of the read and reference methods change the
            // wavelength. This general setter is not available on the delegate.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <summary>
        /// Turns on the auto gain range mode of the power meter module.<br />
        ///
        /// Feature: Power Meter Module<br />
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with the expected power meter module gain range setting.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task TurnOnAutoGainRangeModeAsync(CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting detector {1} gain range to auto.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} gain range to auto.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Auto ranging is enabled, then "*OPC" orders the read-back after the write.
            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Range:Auto 1;*OPC;:Sense{parentModule.Index}:Range:Auto?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            // Quotes are removed before the integer parse.
            responseMessage = responseMessage.Replace("\"", "");

            // The reply must parse as an integer. Anything else is reported with the raw text, and
            // the value must then equal 1.
            var parseSuccessful = int.TryParse(responseMessage, out int autoGainRangeState);

            if(!parseSuccessful)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} gain range to auto. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} gain range to auto. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, responseMessage));
            }

            // Only 1 counts as auto ranging being on. Any other integer, including 0, throws with
            // that value.
            if(autoGainRangeState != 1)
            {
                if(useDetectorTerminology)
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} gain range to auto. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, autoGainRangeState));
                else
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} gain range to auto. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, autoGainRangeState));
            }
        }
        #endregion

        #region IDarkable Implementation
        /// <summary>
        /// Darks the power meter module.<br />
        ///
        /// Feature: Power Meter Calibration
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns></returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with the expected dark result.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task DarkAsync(CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking detector {1}.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out darking module {1}.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // The dark command is sent with "*OPC?", and its immediate reply is validated first.
            // Only then does the code wait for the device to report the operation complete, so a
            // malformed reply throws without waiting.
            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Dark;*OPC?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            // The acknowledgement to "*OPC?" is checked here, before the wait for completion.
            responseValidator.ValidateModuleDarkResponse(parentDevice, parentModule.Index, responseMessage, useDetectorTerminology);

            // The method does not return until the device reports the dark operation finished, so
            // callers may read right after it returns.
            await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
        }

        /// <summary>
        /// Gets the dark state of the power meter module.<br />
        ///
        /// Feature: Power Meter Calibration
        /// </summary>
        /// <param name="cancellationToken">The cancellation token. The default is None.</param>
        /// <returns>The dark state.</returns>
        /// <exception cref="DeviceException">If the connection object is null.</exception>
        /// <exception cref="DeviceTimeoutException">If reading from the device takes too long.</exception>
        /// <exception cref="UnexpectedDeviceResponseException">If the device does not respond with the expected dark state.</exception>
        /// <exception cref="OperationCanceledException">If the operation is canceled via the cancellation token.</exception>
        [GenerateSyncMethod]
        public async Task<EDarkState> GetDarkStateAsync(CancellationToken cancellationToken = default)
        {
            string queryMessageTimeoutExceptionMessage;

            if(useDetectorTerminology)
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} dark state.", parentDevice.Name, parentModule.Index);
            else
                queryMessageTimeoutExceptionMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} dark state.", parentDevice.Name, parentModule.Index);

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // A single query returns the dark state. Parsing and validation are handled by the
            // response validator.
            var responseMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Dark?" + Environment.NewLine, queryMessageTimeoutExceptionMessage, cancellationToken);

            // An unexpected dark-state reply throws from the validator instead of returning a
            // default state.
            return responseValidator.ValidateAndParseModuleDarkStateResponse(parentDevice, parentModule.Index, responseMessage, useDetectorTerminology);
        }
        #endregion
    }
}
