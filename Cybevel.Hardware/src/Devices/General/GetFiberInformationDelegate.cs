/*
 * Asks a detector device for its fiber type and optional core size with one query and turns the
 * comma-separated reply into a FiberInformation. The reply must have one or two portions. The
 * first is unquoted and converted to a fiber type; the second, if present, is cut at its last
 * micro sign and converted to a core size, and without it the core size stays Unknown. Converter
 * failures are rethrown as UnexpectedDeviceResponseException carrying both the failing portion and
 * the full reply. The async and sync methods follow the same steps.
 */
using Hardware.Generators.Attributes;

using System;
using System.Threading;
using System.Threading.Tasks;

using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Exceptions;

using Cybevel.Hardware.Converters;

using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.General
{
    [GenerateSyncMethods]
    internal class GetFiberInformationDelegate
    {
        private readonly IConnection connection;
        private readonly ICatalogProvider catalogProvider;

        private readonly IDetectorDevice parentDevice;

        /// <summary>
        /// The converters are created once per delegate and used only through ToEnum; any exception
        /// they throw is treated as an unrecognized value.
        /// </summary>
        private readonly FiberTypeConverter fiberTypeConverter;
        private readonly CoreSizeConverter coreSizeConverter;

        public GetFiberInformationDelegate(IDetectorDevice parentDevice, IConnection connection, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.catalogProvider = catalogProvider;

            fiberTypeConverter = new FiberTypeConverter();
            coreSizeConverter = new CoreSizeConverter();
        }

        [GenerateSyncMethod]
        public async Task<FiberInformation> GetFiberInformationAsync(CancellationToken cancellationToken = default)
        {
            // Stays Unknown when the reply has no second portion.
            ECoreSize coreSize = ECoreSize.Unknown;

            var fiberInformationResponse = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, "Fiber:INFO?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving fiber information.", parentDevice.Name), cancellationToken);
            // A reply of SM,9µm splits into SM and 9µm, and an empty reply gives one empty
            // portion; three or more portions are rejected.
            var responsePortions = fiberInformationResponse.Split(',');
            if (responsePortions.Length != 1 && responsePortions.Length != 2) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to fiber information query. Response does not have the correct format. Received: {1}.", parentDevice.Name, fiberInformationResponse));
            }

            // Only double quotes are removed, and only from the fiber type portion; the core size
            // portion is converted as received apart from the unit cut.
            responsePortions[0] = responsePortions[0].Replace("\"", string.Empty);
            EFiberType fiberType;
            // Any exception from the converter, not only ArgumentException, is mapped to an
            // unexpected-response error, and the original exception is not attached.
            try {
                fiberType = fiberTypeConverter.ToEnum(responsePortions[0]);
            }
            catch (Exception) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to fiber information query. Fiber type response does not correspond to a fiber type. Expected: SM or MM. Received: {1}. Full Response: {2}", parentDevice.Name, responsePortions[0], fiberInformationResponse));
            }

            if (responsePortions.Length == 2) {
                try {
                    // Text from the last micro sign onward is dropped, so 62.5µm becomes 62.5 and
                    // 9µm becomes 9; a value with no micro sign, such as DUAL, is passed whole.
                    if (responsePortions[1].LastIndexOf('µ') == -1) {
                        coreSize = coreSizeConverter.ToEnum(responsePortions[1]);
                    }
                    else {
                        coreSize = coreSizeConverter.ToEnum(responsePortions[1].Substring(0, responsePortions[1].LastIndexOf('µ')));
                    }
                }
                catch (Exception) {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to fiber information query. Core size response does not correspond to a core size. Expected: 9µm, 50µm, 62.5µm, 100µm, or DUAL. Received: {1}. Full Response: {2}", parentDevice.Name, responsePortions[1], fiberInformationResponse));
                }
            }

            // Construction happens outside the try blocks. A type and size that FiberInformation
            // rejects, such as single mode with a core other than 9µm, therefore propagates as its
            // ArgumentException rather than as an unexpected-response error.
            return new FiberInformation(fiberType, coreSize);
        }

        /// <summary>
        /// Synchronous twin of GetFiberInformationAsync; it looks up the micro sign once and picks
        /// the core size text with a conditional, giving the same results.
        /// </summary>
        public FiberInformation GetFiberInformation()
        {
            ECoreSize coreSize = ECoreSize.Unknown;

            var fiberInformationResponse = connection.QueryOrThrowDeviceTimeoutException(parentDevice, "Fiber:INFO?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving fiber information.", parentDevice.Name));
            var responsePortions = fiberInformationResponse.Split(',');
            if (responsePortions.Length != 1 && responsePortions.Length != 2) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to fiber information query. Response does not have the correct format. Received: {1}.", parentDevice.Name, fiberInformationResponse));
            }

            responsePortions[0] = responsePortions[0].Replace("\"", string.Empty);
            EFiberType fiberType;
            try {
                fiberType = fiberTypeConverter.ToEnum(responsePortions[0]);
            }
            catch (Exception) {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to fiber information query. Fiber type response does not correspond to a fiber type. Expected: SM or MM. Received: {1}. Full Response: {2}", parentDevice.Name, responsePortions[0], fiberInformationResponse));
            }

            if (responsePortions.Length == 2) {
                try {
                    var microIndex = responsePortions[1].LastIndexOf('µ');
                    var coreSizeText = microIndex == -1 ? responsePortions[1] : responsePortions[1].Substring(0, microIndex);
                    coreSize = coreSizeConverter.ToEnum(coreSizeText);
                }
                catch (Exception) {
                    throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to fiber information query. Core size response does not correspond to a core size. Expected: 9µm, 50µm, 62.5µm, 100µm, or DUAL. Received: {1}. Full Response: {2}", parentDevice.Name, responsePortions[1], fiberInformationResponse));
                }
            }

            return new FiberInformation(fiberType, coreSize);
        }
    }
}
