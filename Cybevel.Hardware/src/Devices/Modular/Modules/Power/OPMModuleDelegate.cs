/*
 * Drives a power meter module inside a modular device, but only logging and the software trigger
 * do any work; every other member of the module interface throws NotSupportedException. A logging
 * request runs in fixed stages: check the arguments, send all settings in one chained command,
 * read them back and compare each with the request, start logging, poll the status until it
 * reports Complete, read the log in blocks, then turn the bytes into values. How the bytes are
 * read depends on the parent device's firmware. Every command names the module as Sense plus
 * parentModule.Index and goes through the one shared connection. Each message uses detector or
 * module wording, chosen by useDetectorTerminology.
 */
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.General;
using System.Threading;
using System.Threading.Tasks;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular.Modules.Power
{
    [GenerateSyncMethods]
    internal partial class OPMModuleDelegate : IOPMModule
    {
        /// <summary>
        /// Holds the parent for its Name in every message, for the connection queries and
        /// exceptions that take it, and for the IOPM firmware check that picks how log bytes are
        /// decoded.
        /// </summary>
        private readonly IDevice parentDevice;
        /// <summary>
        /// Supplies the Index used in every command path and the limits used by the range checks.
        /// This class's own Index property throws, so commands must read the index from here.
        /// </summary>
        private readonly IOPMModule parentModule;
        /// <summary>
        /// Carries every query of this class. Within one logging request the calls are awaited one
        /// after another, so replies are read in the order the queries were sent.
        /// </summary>
        private readonly IConnection connection;
        /// <summary>
        /// Gives the trigger edge text that is both sent and later compared with the read-back
        /// value, so the same converter output has to work in both places.
        /// </summary>
        private readonly TriggerEdgeConverter triggerEdgeConverter;
        /// <summary>
        /// Like the edge converter, its text is sent in the command and then compared as a string
        /// with the read-back trigger mode.
        /// </summary>
        private readonly TriggerBehaviourModeConverter triggerBehaviourModeConverter;
        /// <summary>
        /// Used only in the other direction, to turn the status field of the logging state reply
        /// into an ELoggingStatus.
        /// </summary>
        private readonly LoggingStatusConverter loggingStatusConverter;
        /// <summary>
        /// Chosen once at construction and fixed for this instance. It picks the wording of every
        /// timeout and error message and is also passed to each range check.
        /// </summary>
        private readonly bool useDetectorTerminology;
        /// <summary>
        /// CurrentCatalog is read each time a message is built, not cached, so a catalog change
        /// between calls shows up in later messages.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;
        /// <summary>
        /// Built from the same parent device and catalog provider, so its exceptions name the same
        /// device and use the same catalog as this class's own messages.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// The constructor only stores its arguments and creates helpers; it sends nothing to the
        /// instrument. The parent is taken as an IModuleController and stored in the IDevice field.
        /// </summary>
        public OPMModuleDelegate(IModuleController parentDevice, IOPMModule parentModule, IConnection connection, bool useDetectorTerminology, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.parentModule = parentModule;
            this.connection = connection;
            this.useDetectorTerminology = useDetectorTerminology;
            this.catalogProvider = catalogProvider;

            this.triggerEdgeConverter = new TriggerEdgeConverter();
            this.triggerBehaviourModeConverter = new TriggerBehaviourModeConverter();
            this.loggingStatusConverter = new LoggingStatusConverter();
            // The type is written out with its full namespace, but it is the same
            // DeviceExceptionDelegate type brought in by the using directive.
            deviceExceptionDelegate = new Cybevel.Hardware.Devices.General.DeviceExceptionDelegate(parentDevice, catalogProvider);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<System.Collections.Generic.IReadOnlyList<double>> LogDetectorAsync(int numberOfPoints, Cybevel.Hardware.Devices.Power.GainRange gainRange, double averagingTime, Cybevel.Hardware.Devices.General.ETriggerEdge triggerEdge, Cybevel.Hardware.Devices.Power.ETriggerBehaviourMode triggerBehaviourMode, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The overload without a wavelength leaves the module's current wavelength unchanged;
            // no wavelength command is sent or checked.
            return await InternalLogDetectorAsync(numberOfPoints, null, gainRange, averagingTime, triggerEdge, triggerBehaviourMode, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<System.Collections.Generic.IReadOnlyList<double>> LogDetectorAsync(int numberOfPoints, int wavelength, Cybevel.Hardware.Devices.Power.GainRange gainRange, double averagingTime, Cybevel.Hardware.Devices.General.ETriggerEdge triggerEdge, Cybevel.Hardware.Devices.Power.ETriggerBehaviourMode triggerBehaviourMode, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Unlike the overload above, this one passes a wavelength. It is checked against the
            // module range, sent first in the command chain, and read back as field 0 of the
            // reply.
            return await InternalLogDetectorAsync(numberOfPoints, wavelength, gainRange, averagingTime, triggerEdge, triggerBehaviourMode, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public EPowerMeterModuleType Type => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetAveragingTimeAsync(double averagingTime, CancellationToken cancellationToken = default(CancellationToken))
        {
            // In this delegate the averaging time reaches the instrument only as part of the
            // logging parameter command, so there is no standalone setter or getter. The call
            // throws before any I/O.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> GetAveragingTimeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetGainRangeAsync(GainRange gainRange, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The gain range is sent only inside the logging request, as its UpperLimit on the
            // Power:Range command. This standalone setter sends nothing.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<GainRange> GetGainRangeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(double reference, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Insertion-loss reference handling is not offered here at all; the call throws before
            // touching the connection or checking initialization.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task TurnOnAutoGainRangeModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<EAutoGainRangeModeState> GetAutoGainRangeModeStateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetReadingModeAsync(EReadingMode readingMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Reading mode and resolution have no command path in this delegate; each of these
            // members throws at once.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<EReadingMode> GetReadingModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<EResolution> GetResolutionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetWavelengthAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A wavelength can be set only through the LogDetectorAsync overload that takes one,
            // where it is also read back and compared.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<int> GetWavelengthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Single readings are not offered; the only measurement path here is logging, which
            // returns the whole log as a list.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task DarkAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Dark measurement is not offered by this delegate; the call throws before any I/O.
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<EDarkState> GetDarkStateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException("This is not supported for the power meter module delegate.");
        }

        /// <summary>
        /// Shared body of both LogDetectorAsync overloads; a null wavelength means no wavelength
        /// command, query or check. The method returns only after the whole log has been read and
        /// converted. It throws UnexpectedDeviceResponseException at the first reply that does not
        /// parse or does not match what was sent. Timeouts surface through the connection helper
        /// with the message of the current stage. Instrument settings already changed before a
        /// later failure are left as they are.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<System.Collections.Generic.IReadOnlyList<double>> InternalLogDetectorAsync(int numberOfPoints, int? wavelength, Cybevel.Hardware.Devices.Power.GainRange gainRange, double averagingTime, Cybevel.Hardware.Devices.General.ETriggerEdge triggerEdge, Cybevel.Hardware.Devices.Power.ETriggerBehaviourMode triggerBehaviourMode, System.Threading.CancellationToken cancellationToken)
        {
            // When a wavelength is given, it is the first field of the read-back response, which
            // moves every later field index by one.
            int baseIndex = wavelength.HasValue ? 1 : 0;

            // Each block is appended with Concat, which builds a deferred chain over the received
            // arrays. The bytes are copied into one list only after the loop ends.
            IEnumerable<byte> loggingData = new List<byte>();
            // Every input is validated before anything is sent, so a rejected argument leaves the
            // instrument configuration unchanged.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Range checks use the limits of parentModule, not of this delegate, whose limit
            // properties throw.
            deviceExceptionDelegate.ThrowExceptionIfModuleNumberOfLoggingPointsOutOfRange(parentModule, numberOfPoints, useDetectorTerminology);
            deviceExceptionDelegate.ThrowExceptionIfModuleAveragingTimeOutOfRange(parentModule, averagingTime, useDetectorTerminology);

            // The wavelength range is checked only when one was given; the overload without it
            // leaves whatever wavelength the module already has.
            if (wavelength.HasValue)
            {
                deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(parentModule, wavelength.Value, useDetectorTerminology);
            }

            // The gain range must be one the module supports. Its UpperLimit is what is sent and
            // later compared.
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedGainRangeForModule(parentModule, gainRange, useDetectorTerminology);

            // The Ignore trigger mode is refused. Logging waits for the trigger before it
            // completes, so a trigger that is ignored would leave the status poll below waiting.
            deviceExceptionDelegate.ThrowExceptionIfTriggerBehaviourModeIsIgnore(triggerBehaviourMode);

            // These strings are computed once and used twice: in the set command and in the string
            // comparisons after read-back.
            var triggerEdgeCommandValue = triggerEdgeConverter.ToString(triggerEdge);
            var triggerBehaviourModeCommandValue = triggerBehaviourModeConverter.ToString(triggerBehaviourMode);

            // Every set command is followed by *OPC, and only the last one ends with *OPC?. The
            // single reply of 1 therefore confirms that the whole chain has finished before the
            // settings are read back.
            string commandMessage = wavelength.HasValue ? $":Sense{parentModule.Index}:Wavelength {wavelength};*OPC;" : string.Empty;
            // The gain range is sent, and later checked, as its integer UpperLimit. The averaging
            // time is sent with an MS suffix, so it is in milliseconds.
            commandMessage += $":Sense{parentModule.Index}:Power:Range {gainRange.UpperLimit};*OPC;" +
                $":Sense{parentModule.Index}:Function:Parameter:Logging {numberOfPoints},{averagingTime.ToString(System.Globalization.CultureInfo.InvariantCulture)}MS;*OPC;" +
                $":Sense{parentModule.Index}:Trigger:Input:Edge {triggerEdgeCommandValue};*OPC;" +
                $":Sense{parentModule.Index}:Trigger:Input {triggerBehaviourModeCommandValue};*OPC?";

            // One message serves both the set chain and the read-back query, since both belong to
            // setting the logging parameters.
            string timeoutMessage;
            if (useDetectorTerminology)
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting detector {1} logging parameters.", parentDevice.Name, parentModule.Index);
            }
            else
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} logging parameters.", parentDevice.Name, parentModule.Index);
            }
            // For module 2, wavelength 1550, a range UpperLimit of -10, 100 points and 2.5 ms, the
            // chain reads :Sense2:Wavelength 1550;*OPC;:Sense2:Power:Range
            // -10;*OPC;:Sense2:Function:Parameter:Logging 100,2.5MS;*OPC; and then the edge and
            // mode commands, ending in *OPC?. The line ends with Environment.NewLine, so the
            // terminator follows the host system.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, commandMessage + Environment.NewLine, timeoutMessage, cancellationToken);
            // The reply to *OPC? should be 1. Any other reply means that the command chain did not
            // complete as expected.
            if (!Int32.TryParse(response, out int result))
            {
                // This parse uses the current culture and integer style, which allows leading and
                // trailing white space. A reply that is not an integer is reported as raw text.
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }

            // A reply that parses but is not 1, for example 0, is reported with the parsed number
            // rather than the raw text.
            if (result != 1)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, result));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, result));
                }
            }

            // The queries are listed in the same order as the set commands, so the split response
            // lines up with the indices used below: optional wavelength, range, "points, time ms",
            // edge, mode.
            commandMessage = wavelength.HasValue ? $":Sense{parentModule.Index}:Wavelength?;" : string.Empty;
            // The queries follow the order of the set commands and carry no *OPC?, so the reply is
            // only the setting values joined by semicolons.
            commandMessage += $":Sense{parentModule.Index}:Power:Range?;:Sense{parentModule.Index}:Function:Parameter:Logging?;:Sense{parentModule.Index}:Trigger:Input:Edge?;:Sense{parentModule.Index}:Trigger:Input?";

            // The read-back reuses the setting timeout message, so a timeout here is reported the
            // same way as one during the set chain.
            response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, commandMessage + Environment.NewLine, timeoutMessage, cancellationToken);
            // Quotes are removed before splitting so that string fields, such as the trigger edge
            // and mode, can be compared directly with the converter strings.
            response = response.Replace("\"", "");
            // A reply such as 1550;-10;100, 2.5 ms;<edge>;<mode> splits into five fields. A
            // semicolon inside any field would change the count and fail the checks below.
            var queryData = response.Split(';');
            // With a wavelength there must be exactly five fields; the message shows the reply
            // after quotes were removed.
            if (wavelength.HasValue && queryData.Length != 5)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Response does not match the \"<wavelength>;<gain range>;<number of points>, <averaging time> ms;<trigger edge>;<trigger behaviour mode>\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Response does not match the \"<wavelength>;<gain range>;<number of points>, <averaging time> ms;<trigger edge>;<trigger behaviour mode>\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }
            // Without a wavelength the reply must have exactly four fields, starting with the gain
            // range.
            if (!wavelength.HasValue && queryData.Length != 4)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Response does not match the \"<gain range>;<number of points>, <averaging time> ms;<trigger edge>;<trigger behaviour mode>\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Response does not match the \"<gain range>;<number of points>, <averaging time> ms;<trigger edge>;<trigger behaviour mode>\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }

            if (wavelength.HasValue)
            {
                // NumberStyles.Float accepts a reply such as "1.55E+03" but rejects one with a
                // fractional part that will not fit an Int32. The invariant culture keeps parsing
                // independent of the host locale.
                if (!Int32.TryParse(queryData[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out int wavelengthResult))
                {
                    if (useDetectorTerminology)
                    {
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Wavelength response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[0]));
                    }
                    else
                    {
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Wavelength response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[0]));
                    }
                }

                // The int? wavelength is compared through the lifted operator. It has a value
                // here, so this is a plain integer comparison.
                if (wavelengthResult != wavelength)
                {
                    if (useDetectorTerminology)
                    {
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Wavelength response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, wavelength, wavelengthResult));
                    }
                    else
                    {
                        throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Wavelength response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, wavelength, wavelengthResult));
                    }
                }
            }

            // With baseIndex 0 or 1, the gain range is always the field just after the optional
            // wavelength.
            if (!Int32.TryParse(queryData[baseIndex], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out int gainRangeResult))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Gain range response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[baseIndex]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Gain range response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[baseIndex]));
                }
            }

            // The instrument has to echo the exact UpperLimit. A range that it rounds or clamps to
            // another value is treated as a failure, not accepted silently.
            if (gainRangeResult != gainRange.UpperLimit)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, gainRange.UpperLimit, gainRangeResult));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, gainRange.UpperLimit, gainRangeResult));
                }
            }

            // The field "100, 2.5 ms" splits into "100" and " 2.5 ms". Exactly one comma is
            // required.
            var loggingResult = queryData[baseIndex + 1].Split(',');
            if (loggingResult.Length != 2)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Number of points and averaging time response does not match the \"<number of points>, <averaging time> ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[baseIndex + 1]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Number of points and averaging time response does not match the \"<number of points>, <averaging time> ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[baseIndex + 1]));
                }
            }

            // The reply has a space after the comma, as in "100, 2.5 ms". Trimming leaves "2.5
            // ms", which splits into a number and a unit.
            loggingResult[1] = loggingResult[1].Trim();
            // The trimmed "2.5 ms" splits on single spaces into "2.5" and "ms". Two spaces between
            // them would give three parts and fail the next check.
            var averagingTimeResult = loggingResult[1].Split(' ');

            // The error shows the whole points-and-time field, not just the time part, so the
            // reported text matches the format in the message.
            if (averagingTimeResult.Length != 2)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Number of points and averaging time response does not match the \"<number of points>, <averaging time> ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[baseIndex + 1]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Number of points and averaging time response does not match the \"<number of points>, <averaging time> ms\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[baseIndex + 1]));
                }
            }

            // The points field is not trimmed, but the Float style allows leading and trailing
            // white space, so "100" and " 100" both parse.
            if (!Int32.TryParse(loggingResult[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out int numberOfPointsResult))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Number of points response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, loggingResult[0]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Number of points response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, loggingResult[0]));
                }
            }

            // The instrument must keep the exact number of points requested; a clamped or adjusted
            // count fails here.
            if (numberOfPointsResult != numberOfPoints)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Number of points response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, numberOfPoints, numberOfPointsResult));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Number of points response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, numberOfPoints, numberOfPointsResult));
                }
            }

            // Only the number before the space is parsed. The unit text in the second part is not
            // checked.
            if (!double.TryParse(averagingTimeResult[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double queriedAveragingTime))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Averaging time response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, averagingTimeResult[0]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Averaging time response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, averagingTimeResult[0]));
                }
            }

            // This is an exact floating-point comparison. An averaging time that the instrument
            // rounds or formats differently from what was sent, such as 0.1 against 0.10000001, is
            // rejected.
            if (queriedAveragingTime != averagingTime)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Averaging time response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, averagingTime, queriedAveragingTime));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Averaging time response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, averagingTime, queriedAveragingTime));
                }
            }

            // The trigger edge and mode are compared as strings with the converter output, so the
            // converters must produce exactly the form that the instrument returns, case included.
            if (queryData[baseIndex + 2] != triggerEdgeCommandValue)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Trigger edge response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, triggerEdgeCommandValue, queryData[baseIndex + 2]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Trigger edge response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, triggerEdgeCommandValue, queryData[baseIndex + 2]));
                }
            }

            // The mode is compared the same way as the edge, as exact text after quotes were
            // removed.
            if (queryData[baseIndex + 3] != triggerBehaviourModeCommandValue)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting detector {1} logging parameters. Trigger behaviour mode response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, triggerBehaviourModeCommandValue, queryData[baseIndex + 3]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting module {1} logging parameters. Trigger behaviour mode response does not match the expected response. Expected: {2}. Received: {3}.", parentDevice.Name, parentModule.Index, triggerBehaviourModeCommandValue, queryData[baseIndex + 3]));
                }
            }

            // A new timeout message is chosen for the start command, so a timeout here is reported
            // as a failure to start logging.
            if (useDetectorTerminology)
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out starting detector {1} logging.", parentDevice.Name, parentModule.Index);
            }
            else
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out starting module {1} logging.", parentDevice.Name, parentModule.Index);
            }
            // Logging is started only after every read-back value has matched the request.
            response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Function:State Logging,Start;*OPC?" + Environment.NewLine, timeoutMessage, cancellationToken);

            // Starting also ends in *OPC?, so the same two checks apply: the reply must parse as
            // an integer, and that integer must be 1.
            if (!Int32.TryParse(response, out result))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response starting detector {1} logging. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response starting module {1} logging. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }
            // As with the set chain, a numeric reply other than 1 is reported by its parsed value.
            if (result != 1)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response starting detector {1} logging. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, result));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response starting module {1} logging. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, result));
                }
            }
            // This polls every 10 ms with no limit until the instrument reports Complete. If the
            // trigger never arrives, only a status error, a timeout or a thrown exception ends the
            // wait. The delay itself ignores the cancellation token; each status query receives
            // it.
            while (await InternalGetLoggingStatusAsync(cancellationToken) != ELoggingStatus.Complete)
            {
                await Task.Delay(10);
            }
            // Get the log size.
            if (useDetectorTerminology)
            {
                // This message covers every later query of the method, including the block reads.
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} logging results.", parentDevice.Name, parentModule.Index);
            }
            else
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} logging results.", parentDevice.Name, parentModule.Index);
            }
            // The size reply is treated as a number of bytes, since it is counted down by the byte
            // counts passed to the raw block reads.
            response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Function:Result:LogSize?" + Environment.NewLine, timeoutMessage, cancellationToken);

            // The size is parsed with the current culture and integer style; a negative value
            // parses and then makes the block loop run zero times.
            if (!Int32.TryParse(response, out int logSize))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response getting detector {1} logging results. Logging data size response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response getting module {1} logging results. Logging data size response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }

            // The same timeout message is used for the size query, the block-size query and the
            // block reads, because they all belong to retrieving the results.
            response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Function:Result:MaxBlockSize?" + Environment.NewLine, timeoutMessage, cancellationToken);
            // The block size caps each raw read. It is read once and used unchanged for every
            // block.
            if (!Int32.TryParse(response, out int maxBlockSize))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response getting detector {1} logging results. Logging data maximum block size response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response getting module {1} logging results. Logging data maximum block size response is not a valid number. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }

            while (logSize > 0)
            {
                // The log is read in pieces of at most maxBlockSize bytes. For example, a
                // 10000-byte log with a 4096-byte block size is read as 4096, 4096 and 1808. A log
                // size of zero or less reads nothing and returns an empty list. A maxBlockSize of
                // zero or less with a positive log size never shrinks logSize, so the loop does
                // not end.
                var bytesToRead = maxBlockSize < logSize ? maxBlockSize : logSize;
                // Each Block? query is assumed to return the next part of the log, so the order of
                // the concatenated chunks is the order of the samples.
                loggingData = loggingData.Concat(await connection.QueryRawOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Function:Result:Block?" + Environment.NewLine, bytesToRead, timeoutMessage, cancellationToken));
                // Subtracting the amount asked for, not the amount returned, assumes each raw read
                // returns exactly bytesToRead bytes.
                logSize -= bytesToRead;
            }

            // The list gives indexed access for the conversion loops, which read bytes at i*4
            // through i*4+3.
            var loggingDataList = loggingData.ToList();
            // Each sample takes 4 bytes and any trailing bytes short of a whole sample are
            // dropped. For example, 4002 bytes give 1000 values.
            var convertedLoggingData = new double[loggingData.Count() / 4];

            // Firmware 2.5.6 or later sends each sample as a 4-byte little-endian IEEE single.
            // Earlier firmware, or a parent device that is not an IOPM, takes the 24-bit integer
            // path below. Both paths rely on the byte stream being little-endian.
            if (this.parentDevice is Cybevel.Hardware.Devices.Power.IOPM opm && opm.FirmwareVersion >= new Version(2, 5, 6))
            {
                // Each iteration writes only its own slot of the array and reads the list only, so
                // the parallel loop needs no locking.
                System.Threading.Tasks.Parallel.For(0, convertedLoggingData.Length, i =>
                {
                    // Each iteration allocates its own four-byte buffer, so parallel iterations
                    // never share a buffer.
                    var rawValue = new byte[4];
                    rawValue[0] = loggingDataList[i * 4];
                    rawValue[1] = loggingDataList[i * 4 + 1];
                    rawValue[2] = loggingDataList[i * 4 + 2];
                    rawValue[3] = loggingDataList[i * 4 + 3];

                    // The instrument bytes are little-endian, so they are reversed only on a
                    // big-endian host; otherwise BitConverter would read them in the wrong order.
                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(rawValue);

                    // ToSingle gives a float, which widens to double with no change in value when
                    // stored in the result array.
                    convertedLoggingData[i] = BitConverter.ToSingle(rawValue, 0);
                });
            }
            else
            {
                // Same loop shape as the branch above; only the handling of the fourth byte and
                // the integer conversion differ.
                System.Threading.Tasks.Parallel.For(0, convertedLoggingData.Length, i =>
                {
                    var rawValue = new byte[4];
                    rawValue[0] = loggingDataList[i * 4];
                    rawValue[1] = loggingDataList[i * 4 + 1];
                    rawValue[2] = loggingDataList[i * 4 + 2];
                    // Older firmware packs each sample as a 3-byte little-endian integer in 4-byte
                    // slots, so the fourth byte is ignored and forced to zero before the 32-bit
                    // conversion; the sign is restored from bit 23 afterwards.
                    rawValue[3] = 0;

                    if (!BitConverter.IsLittleEndian)
                        Array.Reverse(rawValue);

                    // With byte 3 forced to zero the result is between 0 and 0xFFFFFF, always
                    // non-negative before the sign step below.
                    var intRawValue = BitConverter.ToInt32(rawValue, 0);
                    // 0x00800000 is bit 23, the top bit of a 24-bit value; mask - 1 is 0x007FFFFF,
                    // the low 23 bits.
                    var mask = 0x00800000;
                    // Sign-extends the 24-bit value: bit 23 is the sign bit, so the low 23 bits
                    // are kept and the weight of bit 23 is subtracted. Example: bytes FF FF FF
                    // give 0x7FFFFF - 0x800000 = -1, which becomes -0.001; bytes E8 03 00 give
                    // 1000, which becomes 1.0.
                    intRawValue = (intRawValue & (mask - 1)) - (intRawValue & mask);
                    // The raw integer is scaled by 1/1000, so a raw value of 12345 becomes 12.345.
                    convertedLoggingData[i] = intRawValue / 1000f;
                });
            }

            // The array is copied into a new list and returned through the read-only list
            // interface; its length is the byte count divided by 4.
            return convertedLoggingData.ToList();
        }

        /// <summary>
        /// Reads one logging state reply and maps its status field to ELoggingStatus. The logging
        /// loop calls it after each delay until it gets Complete. Any reply that does not match
        /// becomes an UnexpectedDeviceResponseException, which ends that loop.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<ELoggingStatus> InternalGetLoggingStatusAsync(CancellationToken cancellationToken)
        {
            // Built on every call, so each poll reads the catalog again.
            string timeoutMessage;
            if (useDetectorTerminology)
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} logging status.", parentDevice.Name, parentModule.Index);
            }
            else
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} logging status.", parentDevice.Name, parentModule.Index);
            }
            // Each poll is a separate query sharing the caller's cancellation token, so cancelling
            // stops the loop at its next status query.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":Sense{parentModule.Index}:Function:State?" + Environment.NewLine, timeoutMessage, cancellationToken);
            // Quotes are removed before splitting, so a quoted status compares the same as an
            // unquoted one.
            response = response.Replace("\"", "");
            // The expected form is "LOGGing,<status>" with exactly one comma. Only the second
            // field is converted.
            var queryData = response.Split(',');
            // Exactly one comma is required. The first field is not compared with LOGGing; only
            // the count of fields is checked.
            if (queryData.Length != 2)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} logging status query. Response does not match the \"LOGGing,<status>\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} logging status query. Response does not match the \"LOGGing,<status>\" format expected. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }
            // An ArgumentException from the converter, including its derived types such as
            // ArgumentOutOfRangeException, becomes a device response error; other exception types
            // pass through.
            try
            {
                // The status field is passed without trimming, so white space around it reaches
                // the converter.
                return loggingStatusConverter.ToEnum(queryData[1]);
            }
            catch (ArgumentException)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} logging status query. Expected: 0, 1, or 2. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[1]));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} logging status query. Expected: 0, 1, or 2. Received: {2}.", parentDevice.Name, parentModule.Index, queryData[1]));
                }
            }
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task SendSoftwareTriggerAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only initialization is checked; there are no range checks, since the command takes
            // no arguments.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string timeoutMessage;
            if (useDetectorTerminology)
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out sending software trigger to detector {1}.", parentDevice.Name, parentModule.Index);
            }
            else
            {
                timeoutMessage = catalogProvider.CurrentCatalog.GetString("{0} connection timed out sending software trigger to module {1}.", parentDevice.Name, parentModule.Index);
            }

            // The software trigger is confirmed with *OPC?, so this call returns only after the
            // instrument has acknowledged it with 1.
            string commandMessage = $":Sense{parentModule.Index}:Trigger:Software;*OPC?";
            // The software trigger goes out as its own query, separate from any logging request in
            // this class.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, commandMessage + Environment.NewLine, timeoutMessage, cancellationToken);
            // This is the same two-step check as the logging commands: non-numeric text is
            // reported raw, and a number other than 1 is reported parsed.
            if (!Int32.TryParse(response, out int result))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response sending software trigger to detector {1}. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response sending software trigger to module {1}. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, response));
                }
            }
            // Returning normally means the instrument acknowledged the trigger with 1; this method
            // does not check whether logging was running.
            if (result != 1)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response sending software trigger to detector {1}. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, result));
                }
                else
                {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response sending software trigger to module {1}. Expected: 1. Received: {2}.", parentDevice.Name, parentModule.Index, result));
                }
            }
        }

        #region IDeviceWithWavelengthRange

        /// <inheritdoc />
        public int MinimumWavelength => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <inheritdoc />
        public int MaximumWavelength => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        #endregion

        #region IPowerMeter

        /// <inheritdoc />
        public int MinimumNumberOfLoggingPoints => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <inheritdoc />
        public int MaximumNumberOfLoggingPoints => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <inheritdoc />
        public double MinimumAveragingTime => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <inheritdoc />
        public double MaximumAveragingTime => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        /// <inheritdoc />
        public System.Collections.Generic.IReadOnlyList<Cybevel.Hardware.Devices.Power.GainRange> GainRanges => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        #endregion

        #region IModule

        /// <inheritdoc />
        public int Index => throw new NotSupportedException("This is not supported for the power meter module delegate.");

        #endregion
    }
}
