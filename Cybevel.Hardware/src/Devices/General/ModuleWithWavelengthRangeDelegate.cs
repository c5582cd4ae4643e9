/*
 * Reads and sets the wavelength of one module or detector of a parent device by sending text
 * queries over that device's connection and checking the replies. Both methods first require the
 * parent device to be initialized, build a localized timeout message, and send a command built
 * from the prefix and the module's index. They then strip double quotes from the reply and parse
 * it as an integer. Reads check the value against the module's own range, while writes check the
 * requested value beforehand and compare the read-back with it. The detector flag only switches
 * message wording between detector and module.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Exceptions;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General
{
    [GenerateSyncMethods]
    internal partial class ModuleWithWavelengthRangeDelegate : IDeviceWithWavelengthRange
    {
        /// <summary>
        /// Text placed after the leading colon and before the module index in both commands; prefix
        /// P and index 2 give ":P2:Wavelength?".
        /// </summary>
        readonly string commandPrefix;
        readonly int index;
        /// <summary>
        /// Chooses "detector" rather than "module" in every timeout and error message; it does not
        /// change the commands sent.
        /// </summary>
        readonly bool useDetectorTerminology;
        readonly IDevice parentDevice;
        readonly IModule module;
        readonly IConnection connection;
        /// <summary>
        /// Built in the constructor from the parent device and catalog, and used for the
        /// initialization check and for the range check before a write.
        /// </summary>
        readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Supplies the current localized catalog, looked up each time a message is built.
        /// </summary>
        readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// Takes everything the two methods need; no connection traffic happens here.
        /// </summary>
        internal ModuleWithWavelengthRangeDelegate(IDevice parentDevice, IModule module, string commandPrefix, int index, IConnection connection, bool useDetectorTerminology, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.module = module;
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            this.index = index;
            this.commandPrefix = commandPrefix;
            this.useDetectorTerminology = useDetectorTerminology;
        }

        /// <inheritdoc/>
        public int MinimumWavelength => throw new NotSupportedException("This is not supported by the wavelength range device delegate.");

        /// <inheritdoc/>
        public int MaximumWavelength => throw new NotSupportedException("This is not supported by the wavelength range device delegate.");

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public async Task<int> GetWavelengthAsync(CancellationToken cancellationToken = default)
        {
            // The valid range comes from the module, because this delegate's own range properties
            // throw NotSupportedException; the cast result is only used once a reply has parsed.
            var moduleWithWavelengthRange = module as IDeviceWithWavelengthRange;

            // Stops before anything is sent if the parent device is not initialized.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string errorMessage;

            if (useDetectorTerminology)
            {
                // The timeout text is formatted with the device name and module index before the
                // query, so it is ready to pass along if the connection times out.
                errorMessage = catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving detector {1} wavelength.",
                    parentDevice.Name,
                    module.Index
                );
            }
            else
            {
                errorMessage = catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out retrieving module {1} wavelength.",
                    parentDevice.Name,
                    module.Index
                );
            }

            // Sends the query, for example ":P2:Wavelength?" plus a newline for prefix P and index
            // 2, and awaits the reply; on a timeout the message chosen above is the one reported.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                parentDevice,
                string.Format(":{0}{1}:Wavelength?", commandPrefix, module.Index) + Environment.NewLine,
                errorMessage,
                cancellationToken: cancellationToken
            );

            // Double quotes are removed so that a quoted reply such as "1550" still parses.
            response = response.Replace("\"", "");

            // Float style accepts a decimal point or exponent, so "1550.0" or "1.55E3" yields
            // 1550, while a reply with a nonzero fraction or no number at all fails here.
            if (!int.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var wavelength))
            {
                if (useDetectorTerminology)
                {
                    // Each failure has a detector and a module wording; the detector branch throws
                    // first, so the module throw below is reached only when the flag is false.
                    throw new UnexpectedDeviceResponseException(
                        parentDevice,
                        catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to detector {1} wavelength query. Response is not a valid number. Received: {2}.",
                            parentDevice.Name,
                            module.Index,
                            response
                        )
                    );
                }
                throw new UnexpectedDeviceResponseException(
                    parentDevice,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to module {1} wavelength query. Response is not a valid number. Received: {2}.",
                        parentDevice.Name,
                        module.Index,
                        response
                    )
                );
            }

            // Both bounds are inclusive: with a range of 1000 to 1600, a reply of 1600 is returned
            // and 1601 throws.
            if (wavelength < moduleWithWavelengthRange.MinimumWavelength || wavelength > moduleWithWavelengthRange.MaximumWavelength)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        parentDevice,
                        catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to detector {1} wavelength query. Response is not a valid wavelength. Expected: Value between {2} and {3}. Received: {4}.",
                            parentDevice.Name,
                            module.Index,
                            moduleWithWavelengthRange.MinimumWavelength,
                            moduleWithWavelengthRange.MaximumWavelength,
                            wavelength
                        )
                    );
                }
                throw new UnexpectedDeviceResponseException(
                    parentDevice,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to module {1} wavelength query. Response is not a valid wavelength. Expected: Value between {2} and {3}. Received: {4}.",
                        parentDevice.Name,
                        module.Index,
                        moduleWithWavelengthRange.MinimumWavelength,
                        moduleWithWavelengthRange.MaximumWavelength,
                        wavelength
                    )
                );
            }

            // The wavelength as an integer within the module's range.
            return wavelength;
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public async Task SetWavelengthAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // Both checks run before any command is sent, so a rejected value never reaches the
            // device; the range check also receives the flag for its message wording.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(module, wavelength, useDetectorTerminology);

            string errorMessage;

            if (useDetectorTerminology)
            {
                errorMessage = catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out setting detector {1} wavelength.",
                    parentDevice.Name,
                    module.Index
                );
            }
            else
            {
                errorMessage = catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out setting module {1} wavelength.",
                    parentDevice.Name,
                    module.Index
                );
            }

            // One line sets the wavelength, sends *OPC, then queries the wavelength again, so the
            // reply read here is the read-back; prefix P, index 2 and value 1550 give
            // ":P2:Wavelength 1550;*OPC;:P2:Wavelength?".
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                parentDevice,
                string.Format(":{0}{1}:Wavelength {2};*OPC;:{3}{4}:Wavelength?", commandPrefix, module.Index, wavelength, commandPrefix, module.Index) + Environment.NewLine,
                errorMessage,
                cancellationToken: cancellationToken
            );

            // Quotes are stripped for the same reason as in the read.
            response = response.Replace("\"", "");

            // The read-back is parsed with the same rules as in GetWavelengthAsync, but no range
            // check follows; equality with the requested value is checked instead.
            if (!int.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out int responseValue))
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        parentDevice,
                        catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response setting detector {1} wavelength. Response is not a valid number. Received: {2}.",
                            parentDevice.Name,
                            module.Index,
                            response
                        )
                    );
                }
                throw new UnexpectedDeviceResponseException(
                    parentDevice,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response setting module {1} wavelength. Response is not a valid number. Received: {2}.",
                        parentDevice.Name,
                        module.Index,
                        response
                    )
                );
            }

            // The write counts as done only if the device reports exactly the requested value;
            // asking for 1550 and reading back 1551 throws, and nothing is retried.
            if (wavelength != responseValue)
            {
                if (useDetectorTerminology)
                {
                    throw new UnexpectedDeviceResponseException(
                        parentDevice,
                        catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response setting detector {1} wavelength. Expected: {2}. Received: {3}.",
                            parentDevice.Name,
                            module.Index,
                            wavelength,
                            responseValue
                        )
                    );
                }
                throw new UnexpectedDeviceResponseException(
                    parentDevice,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response setting module {1} wavelength. Expected: {2}. Received: {3}.",
                        parentDevice.Name,
                        module.Index,
                        wavelength,
                        responseValue
                    )
                );
            }

        }
    }
}
