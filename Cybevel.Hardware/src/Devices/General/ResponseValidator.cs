/*
 * Checks replies to dark commands and dark-state queries, throwing
 * UnexpectedDeviceResponseException with a message that names the device and module index. The
 * boolean flag only switches the wording between detector and module.
 */
using System;

using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Exceptions;

using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.General
{
    internal class ResponseValidator
    {
        private readonly DarkStateConverter darkStateConverter;

        private readonly ICatalogProvider catalogProvider;

        public ResponseValidator(ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
            // One converter is created per validator and reused for every dark-state reply.
            darkStateConverter = new DarkStateConverter();
        }

        /// <summary>
        /// Returns normally only when the reply parses as the integer 1; it returns nothing and
        /// reports failure by throwing.
        /// </summary>
        public void ValidateModuleDarkResponse(IDevice device, int moduleIndex, string darkResponse, bool useDetectorTerminology)
        {
            int darkResponseInt;
            // TryParse allows surrounding whitespace and leading zeros, so " 1" and "01" pass;
            // non-numeric text is reported as received.
            if (!Int32.TryParse(darkResponse, out darkResponseInt)) {
                if (useDetectorTerminology) {
                    throw new UnexpectedDeviceResponseException(device, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking detector {1}. Expected: 1. Received: {2}.", device.Name, moduleIndex, darkResponse));
                }
                else {
                    throw new UnexpectedDeviceResponseException(device, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking module {1}. Expected: 1. Received: {2}.", device.Name, moduleIndex, darkResponse));
                }
            }

            // A numeric reply other than 1, such as 0, is reported as the parsed number, so "00"
            // appears as 0 in the message.
            if (darkResponseInt != 1) {
                if (useDetectorTerminology) {
                    throw new UnexpectedDeviceResponseException(device, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking detector {1}. Expected: 1. Received: {2}.", device.Name, moduleIndex, darkResponseInt));
                } else {
                    throw new UnexpectedDeviceResponseException(device, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response darking module {1}. Expected: 1. Received: {2}.", device.Name, moduleIndex, darkResponseInt));
                }
            }
        }

        /// <summary>
        /// Returns whatever DarkStateConverter maps the reply to; only an ArgumentException from it
        /// becomes an unexpected-response error, and other exception types pass through unchanged.
        /// </summary>
        public EDarkState ValidateAndParseModuleDarkStateResponse(IDevice device, int moduleIndex, string darkStateResponse, bool useDetectorTerminology)
        {
            try {
                return darkStateConverter.ToEnum(darkStateResponse);
            }
            catch (ArgumentException) {
                if (useDetectorTerminology) {
                    throw new UnexpectedDeviceResponseException(device, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to detector {1} dark state query. Expected: 0 or 1. Received: {2}", device.Name, moduleIndex, darkStateResponse));
                }
                else {
                    throw new UnexpectedDeviceResponseException(device, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} dark state query. Expected: 0 or 1. Received: {2}", device.Name, moduleIndex, darkStateResponse));
                }
            }
        }
    }
}
