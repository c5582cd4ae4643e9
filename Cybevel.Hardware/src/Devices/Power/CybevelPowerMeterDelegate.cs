using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Power
{
    /// <summary>
    /// The device delegate for a CYBEVEL device with power meter detectors: detector count, power
    /// and insertion loss reads, and insertion loss references. Detectors and wavelengths are
    /// checked against the parent device before anything is sent.
    /// </summary>
    [GenerateSyncMethods]
    internal partial class CybevelPowerMeterDelegate
    {
        private readonly IDetectorDevice parentDevice;
        private readonly IConnection connection;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// The query for the number of detectors, such as "POW:NUM?".
        /// </summary>
        private readonly string numberOfDetectorsCommand;

        /// <summary>
        /// The insertion loss reference command header, such as "REF:POW". The query form adds "?".
        /// </summary>
        private readonly string ilReferenceCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="CybevelPowerMeterDelegate"/> class with the
        /// default commands.
        /// </summary>
        /// <param name="parentDevice">The parent device.</param>
        /// <param name="connection">The interface connection.</param>
        /// <param name="catalogProvider">The catalog provider.</param>
        public CybevelPowerMeterDelegate(IDetectorDevice parentDevice, IConnection connection, ICatalogProvider catalogProvider)
            : this(parentDevice, connection, "POW:NUM?", "REF:POW", catalogProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CybevelPowerMeterDelegate"/> class.
        /// </summary>
        /// <param name="parentDevice">The parent device.</param>
        /// <param name="connection">The interface connection.</param>
        /// <param name="numberOfDetectorsCommand">The query for the number of detectors.</param>
        /// <param name="ilReferenceCommand">The insertion loss reference command header.</param>
        /// <param name="catalogProvider">The catalog provider.</param>
        public CybevelPowerMeterDelegate(IDetectorDevice parentDevice, IConnection connection, string numberOfDetectorsCommand, string ilReferenceCommand, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.numberOfDetectorsCommand = numberOfDetectorsCommand;
            this.ilReferenceCommand = ilReferenceCommand;
            this.catalogProvider = catalogProvider;
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
        }

        /// <summary>
        /// Gets the number of detectors. Used while the parent initializes, so no initialization
        /// check is made.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<int> GetNumberOfDetectorsAsync(CancellationToken cancellationToken = default)
        {
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: this.numberOfDetectorsCommand + Environment.NewLine,
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving number of detectors.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            if (!int.TryParse(response, NumberStyles.Integer, CultureInfo.InvariantCulture, out int numberOfDetectors) || numberOfDetectors < 0)
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to number of detectors query. Response is not a valid number of detectors. Received: {1}.", this.parentDevice.Name, response));
            }
            return numberOfDetectors;
        }

        /// <summary>
        /// Gets the insertion loss reference of a detector at a wavelength.
        /// </summary>
        /// <returns>[dBm] The reference.</returns>
        [GenerateSyncMethod]
        public async Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            ThrowExceptionIfInvalid(detector, wavelength);
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"{this.ilReferenceCommand}:DET{detector}? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving IL reference.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            return ParseValue(response, "IL reference");
        }

        /// <summary>
        /// Sets the insertion loss reference of a detector at a wavelength; the device must report
        /// the value back.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            ThrowExceptionIfInvalid(detector, wavelength);
            var formattedReference = reference.ToString("F2", CultureInfo.InvariantCulture);
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"{this.ilReferenceCommand}:DET{detector} {wavelength},{formattedReference};*OPC;{this.ilReferenceCommand}:DET{detector}? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting IL reference.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            var setReference = ParseValue(response, "IL reference");
            if (setReference.ToString("F2", CultureInfo.InvariantCulture) != formattedReference)
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting IL reference. Expected: {1}. Received: {2}.", this.parentDevice.Name, formattedReference, response));
            }
        }

        /// <summary>
        /// References insertion loss on a detector at a wavelength.
        /// </summary>
        /// <returns>[dBm] The reference taken.</returns>
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => ReferenceILAsync(detector, wavelength, false, cancellationToken);

        /// <summary>
        /// References insertion loss on a detector at a wavelength and, if asked, sets the same
        /// reference on every other detector.
        /// </summary>
        /// <returns>[dBm] The reference taken.</returns>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            ThrowExceptionIfInvalid(detector, wavelength);
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"{this.ilReferenceCommand}:DET{detector} {wavelength};*OPC;{this.ilReferenceCommand}:DET{detector}? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out referencing IL.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            var reference = ParseValue(response, "IL reference");

            if (applyReferenceToAllDetectors)
            {
                foreach (var otherDetector in this.parentDevice.Detectors.Where(module => module.Index != detector))
                {
                    await SetILReferenceAsync(otherDetector.Index, wavelength, reference, cancellationToken);
                }
            }
            return reference;
        }

        /// <summary>
        /// Reads the insertion loss of a detector at a wavelength.
        /// </summary>
        /// <returns>[dB] The insertion loss.</returns>
        [GenerateSyncMethod]
        public async Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            ThrowExceptionIfInvalid(detector, wavelength);
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"READ:IL:DET{detector}? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading IL.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            return ParseValue(response, "IL");
        }

        /// <summary>
        /// Reads the power of a detector at a wavelength.
        /// </summary>
        /// <returns>[dBm] The power.</returns>
        [GenerateSyncMethod]
        public async Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            ThrowExceptionIfInvalid(detector, wavelength);
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"READ:POW:DET{detector}? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading power.", this.parentDevice.Name),
                                    cancellationToken: cancellationToken);
            return ParseValue(response, "power");
        }

        /// <summary>
        /// Reads the insertion losses of several detectors at a wavelength in one query.
        /// </summary>
        /// <returns>[dB] The insertion losses, in the order of the detectors.</returns>
        [GenerateSyncMethod]
        public Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
            => ReadMultipleValuesAsync("READ:IL:DET", "IL", detectors, wavelength, cancellationToken);

        /// <summary>
        /// Reads the powers of several detectors at a wavelength in one query.
        /// </summary>
        /// <returns>[dBm] The powers, in the order of the detectors.</returns>
        [GenerateSyncMethod]
        public Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
            => ReadMultipleValuesAsync("READ:POW:DET", "power", detectors, wavelength, cancellationToken);

        /// <summary>
        /// Sends "{header}{d1},{d2}? {wavelength}" and expects one comma-separated value a detector.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<List<double>> ReadMultipleValuesAsync(string header, string valueName, IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
        {
            var detectorList = detectors.ToList();
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            foreach (var detector in detectorList)
            {
                this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            }

            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                                    device: this.parentDevice,
                                    message: $"{header}{string.Join(",", detectorList)}? {wavelength}{Environment.NewLine}",
                                    timeoutMessage: this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading {1} of several detectors.", this.parentDevice.Name, valueName),
                                    cancellationToken: cancellationToken);
            var values = response.Split(',');
            if (values.Length != detectorList.Count)
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading {1} of several detectors. Expected {2} values. Received: {3}.", this.parentDevice.Name, valueName, detectorList.Count, response));
            }
            return values.Select(value => ParseValue(value, valueName)).ToList();
        }

        private void ThrowExceptionIfInvalid(int detector, int wavelength)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
        }

        private double ParseValue(string response, string valueName)
        {
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                throw new UnexpectedDeviceResponseException(this.parentDevice,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading {1}. Response is not a valid number. Received: {2}.", this.parentDevice.Name, valueName, response));
            }
            return value;
        }
    }
}
