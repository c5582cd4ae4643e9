/*
 * Builds the list of detectors attached to an instrument by probing numbered detector slots from a
 * minimum index up to 16 over a text command connection. For each slot it sends the info command
 * with the index filled in and skips slots that answer with the execution-error reply. Otherwise
 * the reply must be five comma-separated fields, where field 0 is the serial number and field 2 is
 * the firmware version. For IRLM parents with a serial number, two more queries (RDSP, then CAM)
 * choose between a plain serial-numbered detector and an RDSPDetector carrying a camera serial.
 * GetDetectors repeats the async sequence with blocking queries.
 */
using Hardware.Generators.Attributes;

using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Exceptions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// The device delegate for a device that implements the get detectors behavior.
    /// </summary>
    [GenerateSyncMethods] 
    internal class GetDetectorsDelegate 
    {
        /// <summary>
        /// The interface connection.
        /// </summary>
        private readonly IConnection connection;

        /// <summary>
        /// The parent device.
        /// </summary>
        private readonly IDetectorDevice parentDevice;

        /// <summary>
        /// The detector information command.
        /// </summary>
        private readonly string detectorInfoCommand;

        /// <summary>
        /// The minimum detector index.
        /// </summary>
        private readonly int minimumDetectorIndex;

        /// <summary>
        /// The catalog provider.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// The maximum detector index.
        /// </summary>
        private const int MAX_DETECTOR_INDEX = 16;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="GetDetectorsDelegate"/> class.
        /// </summary>
        /// <param name="parentDevice">The parent device.</param>
        /// <param name="connection">The interface connection.</param>
        /// <param name="catalogProvider">The catalog provider.</param>
        public GetDetectorsDelegate( 
            IDetectorDevice parentDevice,
            IConnection connection,
            ICatalogProvider catalogProvider )
        : this( parentDevice, connection, 1, "POW:DET{0}:INFO?", catalogProvider )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetDetectorsDelegate"/> class.
        /// </summary>
        /// <param name="parentDevice">The parent device.</param>
        /// <param name="connection">The interface connection.</param>
        /// <param name="minimumDetectorIndex">The index of the first detector reported in the response.</param>
        /// <param name="detectorInfoCommand">The command for retrieving detector information.</param>
        /// <param name="catalogProvider">The catalog provider.</param>
        public GetDetectorsDelegate( 
            IDetectorDevice parentDevice,
            IConnection connection,
            int minimumDetectorIndex,
            string detectorInfoCommand,
            ICatalogProvider catalogProvider )
        {
            // Values are stored as given with no null checks. A null command is tolerated later by
            // the ?? fallback in the queries.
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.detectorInfoCommand = detectorInfoCommand;
            this.minimumDetectorIndex = minimumDetectorIndex;
            this.catalogProvider = catalogProvider;
        }

        /// <summary>
        /// Returns the detectors.
        /// </summary>
        /// <param name="numberOfDetectors">The number of detectors.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public async Task<IReadOnlyList<DeviceDetector>> GetDetectorsAsync( int numberOfDetectors, CancellationToken cancellationToken = default )
        {
            // Detectors are added in ascending slot order, so the returned list is ordered by
            // index and not by reply order.
            var detectors = new List<DeviceDetector>();

            // With the default constructor the slots are 1 through 16, so there are at most 16
            // info queries plus the follow-ups. A minimum of 0 would probe 17 slots.
            for ( int detectorIndex = minimumDetectorIndex; detectorIndex <= MAX_DETECTOR_INDEX; detectorIndex++ )
            {
                // The count is checked before each query, so no slot past the last needed one is
                // probed. For example, a request for 2 detectors where slot 2 errors queries slots
                // 1, 2 and 3, then stops at 4. A request for 0 returns an empty list without any
                // query.
                if (detectors.Count() == numberOfDetectors)
                {
                    break;
                }

                // The slot index fills the {0} placeholder, so the default command becomes
                // POW:DET3:INFO? for slot 3. A newline is appended as the terminator. A null
                // command formats as an empty string, so only the newline is sent.
                var detectorInfoResponse = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                    parentDevice,
                    string.Format( detectorInfoCommand ?? string.Empty, detectorIndex ) + Environment.NewLine,
                    catalogProvider.CurrentCatalog.GetString( "{0} connection timed out retrieving detector {1} information.", parentDevice.Name, detectorIndex ) );

                // string.Equals is an exact ordinal match here. Only this precise reply marks an
                // empty slot, and any other error text falls through to the field-count check.
                if ( detectorInfoResponse.Equals( "-200,\"Execution error\"" ) )
                {
                    continue;
                }

                var detectorInfoParts = detectorInfoResponse.Split(',');

                // A serial number or version containing a comma changes the field count, so it
                // throws rather than being misread.
                if ( detectorInfoParts.Length != 5 )
                {
                    throw new UnexpectedDeviceResponseException( parentDevice, catalogProvider.CurrentCatalog.GetString( "Unexpected {0} response to detector information query for detector {1}. Response does not have the correct format. Received: {2}.", parentDevice.Name, detectorIndex, detectorInfoResponse ) );
                }

                var firmwareVersionString = detectorInfoParts[ 2 ];

                Version firmwareVersion;
                try
                {
                    // Version.Parse needs two to four numeric components. For example, 1.2.3
                    // parses, but 1 or 1.2a throws and is rewrapped below with the original as the
                    // inner exception.
                    firmwareVersion = Version.Parse( firmwareVersionString );
                }
                catch ( Exception ex )
                {
                    throw new UnexpectedDeviceResponseException( parentDevice, catalogProvider.CurrentCatalog.GetString( "Unexpected {0} response to *IDN? query. Firmware version response is not a valid firmware version. Received: {1}. Full Response: {2}.", parentDevice.Name, firmwareVersionString, detectorInfoResponse ), ex );
                }                                               

                // Split never yields null elements, so only an empty first field reaches this
                // branch. Whitespace is kept and treated as a serial number.
                if ( string.IsNullOrEmpty( detectorInfoParts[ 0 ] ) )
                {
                    detectors.Add( new DeviceDetector( detectorIndex, firmwareVersion ) );
                    continue;
                }

                // Non-IRLM devices stop here with the flag false and issue no RDSP or CAM queries.
                if (!(parentDevice is IRLM))
                {
                    detectors.Add(new DeviceDetectorWithSerialNumber(detectorIndex, detectorInfoParts[0], firmwareVersion, false));
                    continue;
                }

                // This RDSP query is sent only for an IRLM parent whose slot reported a non-empty
                // serial number.
                var rdspResponse = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                    parentDevice,
                    string.Format( "POW:DET{0}:RDSP?", detectorIndex ) + Environment.NewLine,
                    catalogProvider.CurrentCatalog.GetString(
                        "{0} connection timed out retrieving detector {1} information.",
                        parentDevice.Name,
                        detectorIndex ) );

                // Replies that are not integers, such as error text, get the same result as a
                // parsed value other than 1.
                if ( !int.TryParse( rdspResponse, out var rdspValue ) )
                {
                    detectors.Add( new DeviceDetectorWithSerialNumber( detectorIndex, detectorInfoParts[ 0 ], firmwareVersion, false ) );
                    continue;
                }

                // Only the value 1 goes on to the camera query. For example, 0 or 2 produces a
                // serial-numbered detector with the flag false.
                if (rdspValue != 1)
                {
                    detectors.Add(new DeviceDetectorWithSerialNumber(detectorIndex, detectorInfoParts[0], firmwareVersion, false));
                    continue;
                }

                // From here on every outcome passes true as the fourth argument, which is the same
                // value RDSPDetector passes to its base.
                var rdspCameraResponse = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                    parentDevice,
                    string.Format( "POW:DET{0}:CAM?", detectorIndex ) + Environment.NewLine,
                    catalogProvider.CurrentCatalog.GetString(
                        "{0} connection timed out retrieving detector {1} information.",
                        parentDevice.Name,
                        detectorIndex ) );

                // These two error replies keep the detector as serial-numbered with the flag true
                // but no camera serial.
                if ( string.CompareOrdinal(rdspCameraResponse, "-113,\"Undefined header\"") == 0 || string.CompareOrdinal(rdspCameraResponse, "-200,\"Execution error\"") == 0 )
                {
                    detectors.Add(new DeviceDetectorWithSerialNumber(detectorIndex, detectorInfoParts[0], firmwareVersion, true));
                    continue;
                }

                // An empty reply or 0 gets the same result as the error replies above.
                if (rdspCameraResponse == string.Empty || rdspCameraResponse == "0")
                {
                    detectors.Add(new DeviceDetectorWithSerialNumber(detectorIndex, detectorInfoParts[0], firmwareVersion, true));
                    continue;
                }

                // Any other reply becomes the camera serial number. RDSPDetector throws an
                // argument exception if that text is null or only whitespace.
                detectors.Add(new RDSPDetector(detectorIndex, detectorInfoParts[0], firmwareVersion, rdspCameraResponse));              
            }

            // This check is reached either by the early break, where the count equals the request,
            // or after slot 16. For example, a request for 3 with only 2 usable slots reports
            // Expected 3 and Detected 2.
            if ( detectors.Count() < numberOfDetectors )
            {
                throw new UnexpectedDeviceResponseException( parentDevice, catalogProvider.CurrentCatalog.GetString( "Unexpected {0} response to detector information queries. Not enough detectors. Expected: {1}. Detected: {2}.", parentDevice.Name, numberOfDetectors, detectors.Count() ) );
            }

            return detectors;
        }

        /// <summary>
        /// Returns the detectors.
        /// </summary>
        /// <param name="numberOfDetectors">The number of detectors.</param>
        /// <returns>The detectors.</returns>
        public IReadOnlyList<DeviceDetector> GetDetectors( int numberOfDetectors )
        {
            // This is the blocking form of GetDetectorsAsync, with the same slot range, early stop
            // and shortfall check.
            var detectors = new List<DeviceDetector>();

            for ( int detectorIndex = minimumDetectorIndex; detectorIndex <= MAX_DETECTOR_INDEX; detectorIndex++ )
            {
                if ( detectors.Count() == numberOfDetectors )
                {
                    break;
                }

                // The query and timeout message are the same as in the async path, and the call
                // blocks until the reply arrives.
                var detectorInfoResponse = connection.QueryOrThrowDeviceTimeoutException(
                    parentDevice,
                    string.Format( detectorInfoCommand ?? string.Empty, detectorIndex ) + Environment.NewLine,
                    catalogProvider.CurrentCatalog.GetString( "{0} connection timed out retrieving detector {1} information.", parentDevice.Name, detectorIndex ) );

                // An exact match with the execution-error reply skips the slot without counting
                // it.
                if ( detectorInfoResponse.Equals( "-200,\"Execution error\"" ) )
                {
                    continue;
                }

                // As in the async path, exactly five fields are required, with the serial in field
                // 0 and the firmware version in field 2.
                var detectorInfoParts = detectorInfoResponse.Split( ',' );

                if ( detectorInfoParts.Length != 5 )
                {
                    throw new UnexpectedDeviceResponseException( parentDevice, catalogProvider.CurrentCatalog.GetString( "Unexpected {0} response to detector information query for detector {1}. Response does not have the correct format. Received: {2}.", parentDevice.Name, detectorIndex, detectorInfoResponse ) );
                }

                var firmwareVersionString = detectorInfoParts[ 2 ];

                Version firmwareVersion;
                try
                {
                    firmwareVersion = Version.Parse( firmwareVersionString );
                }
                catch ( Exception ex )
                {
                    throw new UnexpectedDeviceResponseException( parentDevice, catalogProvider.CurrentCatalog.GetString( "Unexpected {0} response to *IDN? query. Firmware version response is not a valid firmware version. Received: {1}. Full Response: {2}.", parentDevice.Name, firmwareVersionString, detectorInfoResponse ), ex );
                }

                if ( string.IsNullOrEmpty( detectorInfoParts[ 0 ] ) )
                {
                    detectors.Add( new DeviceDetector( detectorIndex, firmwareVersion ) );
                    continue;
                }

                if ( !( parentDevice is IRLM ) )
                {
                    detectors.Add( new DeviceDetectorWithSerialNumber( detectorIndex, detectorInfoParts[ 0 ], firmwareVersion, false ) );
                    continue;
                }

                var rdspResponse = connection.QueryOrThrowDeviceTimeoutException(
                    parentDevice,
                    string.Format( "POW:DET{0}:RDSP?", detectorIndex ) + Environment.NewLine,
                    catalogProvider.CurrentCatalog.GetString(
                        "{0} connection timed out retrieving detector {1} information.",
                        parentDevice.Name,
                        detectorIndex ) );

                // The async path's two checks are merged into one here. A non-integer reply or any
                // value other than 1 ends with the flag false.
                if ( !int.TryParse( rdspResponse, out var rdspValue ) || rdspValue != 1 )
                {
                    detectors.Add( new DeviceDetectorWithSerialNumber( detectorIndex, detectorInfoParts[ 0 ], firmwareVersion, false ) );
                    continue;
                }

                // The camera query is issued only when the RDSP reply parsed to exactly 1.
                var rdspCameraResponse = connection.QueryOrThrowDeviceTimeoutException(
                    parentDevice,
                    string.Format( "POW:DET{0}:CAM?", detectorIndex ) + Environment.NewLine,
                    catalogProvider.CurrentCatalog.GetString(
                        "{0} connection timed out retrieving detector {1} information.",
                        parentDevice.Name,
                        detectorIndex ) );

                // The == operator on strings is ordinal, matching the CompareOrdinal checks in the
                // async path. All four replies give a serial-numbered detector with the flag true.
                if ( rdspCameraResponse == "-113,\"Undefined header\""
                    || rdspCameraResponse == "-200,\"Execution error\""
                    || rdspCameraResponse == string.Empty
                    || rdspCameraResponse == "0" )
                {
                    detectors.Add( new DeviceDetectorWithSerialNumber( detectorIndex, detectorInfoParts[ 0 ], firmwareVersion, true ) );
                    continue;
                }

                // Any remaining reply is taken as the camera serial number and validated by the
                // RDSPDetector constructor.
                detectors.Add( new RDSPDetector( detectorIndex, detectorInfoParts[ 0 ], firmwareVersion, rdspCameraResponse ) );
            }

            if ( detectors.Count() < numberOfDetectors )
            {
                throw new UnexpectedDeviceResponseException( parentDevice, catalogProvider.CurrentCatalog.GetString( "Unexpected {0} response to detector information queries. Not enough detectors. Expected: {1}. Detected: {2}.", parentDevice.Name, numberOfDetectors, detectors.Count() ) );
            }

            // The List is returned as IReadOnlyList, so callers receive only the detectors
            // actually found, up to the requested count.
            return detectors;
        }
    }
}
