using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Power;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Power
{
    /// <summary>
    /// Represents module with detector.
    /// </summary>
    [GenerateSyncMethods]
    public partial class OPMModule : IOPMModule
    {
        #region Private data

        // Index
        private int index;

        // Wavelengths
        private int minimumWavelength, maximumWavelength;

        private readonly IModuleController parentDevice;
        private readonly IConnection connection;
        private readonly List<GainRange> gainRanges;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;
        private readonly ModuleWithWavelengthRangeDelegate moduleWithWavelengthRangeDelegate;
        private readonly PowerMeterModuleDelegate powerMeterModuleDelegate;
        private readonly OPMModuleDelegate opmModuleDelegate;

        private readonly ICatalogProvider catalogProvider;

        // Averaging Time
        private double minimumAveragingTime, maximumAveragingTime;

        // Number of Logging Points
        private int minimumNumberOfLoggingPoints, maximumNumberOfLoggingPoints;
        #endregion
        #region Constructor

        internal OPMModule(IModuleController parentDevice, EPowerMeterModuleType moduleType, int index, int minimumWavelength, int maximumWavelength, double minimumAveragingTime, double maximumAveragingTime, int minimumNumberOfLoggingPoints, int maximumNumberOfLoggingPoints, IConnection connection, bool useDetectorTerminology, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.catalogProvider = catalogProvider;

            // The exception helper is built first because the wait-for-operation helper below
            // takes it as an argument. Moving this line after that construction would pass null.
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            // "SENSe" and the module index are passed together, so this helper addresses
            // wavelength commands to this module's channel. Each helper gets `this` before Index
            // and the limits below are assigned, so while the constructor runs they still hold
            // their default values.
            moduleWithWavelengthRangeDelegate = new ModuleWithWavelengthRangeDelegate(parentDevice, this, "SENSe", index, connection, useDetectorTerminology, catalogProvider);

            // Reading power, insertion loss, references, gain, averaging, resolution and dark
            // calibration all go through this helper.
            powerMeterModuleDelegate = new PowerMeterModuleDelegate(parentDevice, this, connection, useDetectorTerminology, catalogProvider);
            // Only triggered logging and the software trigger go through this helper. The other
            // members of the power meter interface use the helper above.
            opmModuleDelegate = new OPMModuleDelegate(parentDevice, this, connection, useDetectorTerminology, catalogProvider);

            // This helper depends on deviceExceptionDelegate, which must already exist when this
            // line runs.
            waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(parentDevice, connection, deviceExceptionDelegate, catalogProvider);

            // Values are stored through private setters, which skip the initialization check that
            // every getter performs. This lets the constructor fill them in while the parent
            // device is not yet initialized.
            Index = index;

            // The wavelength limits are stored as given. Nothing here checks that the minimum is
            // at most the maximum.
            MinimumWavelength = minimumWavelength;
            MaximumWavelength = maximumWavelength;

            // The averaging time limits are in milliseconds and are not cross-checked here.
            MinimumAveragingTime = minimumAveragingTime;
            MaximumAveragingTime = maximumAveragingTime;

            // The logging point limits are stored without validation. This file does not apply
            // them to LogDetectorAsync.
            MinimumNumberOfLoggingPoints = minimumNumberOfLoggingPoints;
            MaximumNumberOfLoggingPoints = maximumNumberOfLoggingPoints;

            // Create list with acceptable gain ranges
            gainRanges = new List<GainRange>
            {
                new GainRange(-10, 10),
                new GainRange(-30, -10),
                new GainRange(-50, -30),
                new GainRange(-70, -50),
                new GainRange(-80, -70)
            };

            // The module type is assigned last and has a private setter, so it is fixed for the
            // life of this object. Unlike the other properties, its getter does not check
            // initialization.
            Type = moduleType;
        }

        #endregion

        #region Properties

        public EPowerMeterModuleType Type { get; private set; }

        /// <summary>
        /// The module index.
        /// </summary>
        public int Index
        {
            get
            {
                // Every limit getter first asks the parent device whether it is initialized and
                // throws if it is not. Reading any of these properties before the device is
                // initialized fails instead of returning the stored value.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return index;
            }
            private set
            {
                index = value;
            }
        }

        /// <summary>
        /// Minimum wavelength in nm.
        /// </summary>
        public int MinimumWavelength
        {
            get
            {
                // The same initialization check as for Index applies here.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return minimumWavelength;
            }
            private set
            {
                minimumWavelength = value;
            }
        }

        /// <summary>
        /// Maximum wavelength in nm.
        /// </summary>
        public int MaximumWavelength
        {
            get
            {
                // The same initialization check as for Index applies here.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return maximumWavelength;
            }
            private set
            {
                maximumWavelength = value;
            }
        }
        /// <summary>
        /// Minimum averaging time in milliseconds.
        /// </summary>
        public double MinimumAveragingTime
        {
            get
            {
                // The same initialization check as for Index applies here.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return minimumAveragingTime;
            }
            private set
            {
                minimumAveragingTime = value;
            }
        }

        /// <summary>
        /// Maximum averaging time in milliseconds.
        /// </summary>
        public double MaximumAveragingTime
        {
            get
            {
                // The same initialization check as for Index applies here.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return maximumAveragingTime;
            }
            private set
            {
                maximumAveragingTime = value;
            }
        }

        /// <summary>
        /// Minimum number of logging points.
        /// </summary>
        public int MinimumNumberOfLoggingPoints
        {
            get
            {
                // The same initialization check as for Index applies here.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return minimumNumberOfLoggingPoints;
            }
            private set
            {
                minimumNumberOfLoggingPoints = value;
            }
        }

        /// <summary>
        /// Maximum number of logging points.
        /// </summary>
        public int MaximumNumberOfLoggingPoints
        {
            get
            {
                // The same initialization check as for Index applies here.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return maximumNumberOfLoggingPoints;
            }
            private set
            {
                maximumNumberOfLoggingPoints = value;
            }
        }
        /// <summary>
        /// Returns available gain ranges.
        /// </summary>
        public IReadOnlyList<GainRange> GainRanges
        {
            get
            {
                // The same initialization check applies to the gain ranges.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // The same list instance is returned on every call, so all callers see one shared
                // set of five ranges. The ranges run from +10 down to -80 with no gaps: four steps
                // of 20 and a last step of 10 (-70 to -80).
                return gainRanges;
            }
        }

        #endregion

        #region Methods

        #region IPowerMeterModule

        /// <summary>
        /// Dark calibration.
        /// </summary>
        [GenerateSyncMethod]
        public Task DarkAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The cancellation token is handed through unchanged. Cancellation behaviour is
            // decided by the helper.
            return powerMeterModuleDelegate.DarkAsync(cancellationToken);
        }

        /// <summary>
        /// Only reads the auto gain state. TurnOnAutoGainRangeModeAsync switches the mode on.
        /// </summary>
        [GenerateSyncMethod]
        public Task<EAutoGainRangeModeState> GetAutoGainRangeModeStateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.GetAutoGainRangeModeStateAsync(cancellationToken);
        }

        /// <summary>
        /// Returns averaging time (in milliseconds).
        /// </summary>
        /// <returns>Averaging time (in milliseconds).</returns>
        [GenerateSyncMethod]
        public Task<double> GetAveragingTimeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.GetAveragingTimeAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the state of the Dark process.
        /// </summary>
        /// <returns>State of dark calibration progress.</returns>
        [GenerateSyncMethod]
        public Task<EDarkState> GetDarkStateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.GetDarkStateAsync(cancellationToken);
        }

        /// <summary>
        /// Returns current gain range.
        /// </summary>
        /// <returns>Current gain range.</returns>
        [GenerateSyncMethod]
        public Task<GainRange> GetGainRangeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The helper returns a GainRange instance. Whether it equals one of the entries in
            // GainRanges depends on the helper.
            return powerMeterModuleDelegate.GetGainRangeAsync(cancellationToken);
        }

        /// <summary>
        /// Returns reference insertion loss (in dB).
        /// </summary>
        /// <returns>Reference insertion loss (in dB).</returns>
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // This overload applies to the currently set wavelength. The overload below takes an
            // explicit wavelength in nm.
            return powerMeterModuleDelegate.GetILReferenceAsync(cancellationToken);
        }

        /// <summary>
        /// Returns reference insertion loss for given wavelength (in dB).
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <returns>Reference insertion loss for given wavelength (in dB).</returns>
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.GetILReferenceAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// Returns current reading mode.
        /// </summary>
        /// <returns>Current reading mode.</returns>
        [GenerateSyncMethod]
        public Task<EReadingMode> GetReadingModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.GetReadingModeAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the current resolution.
        /// </summary>
        /// <returns>Current resolution.</returns>
        [GenerateSyncMethod]
        public Task<EResolution> GetResolutionAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.GetResolutionAsync(cancellationToken);
        }


        /// <summary>
        /// Reads the current wavelength of the module (in nanometers [nm]).
        /// </summary>
        /// <returns>Wavelength in nm.</returns>
        [GenerateSyncMethod]
        public Task<int> GetWavelengthAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Wavelength get and set are handled by the SENSe channel helper rather than the power
            // meter helper.
            return moduleWithWavelengthRangeDelegate.GetWavelengthAsync(cancellationToken);
        }

        /// <summary>
        /// Logs the detector.
        /// </summary>
        /// <param name="numberOfPoints">The number of the points.</param>
        /// <param name="gainRange">The gain range.</param>
        /// <param name="averagingTime">The averaging time.</param>
        [GenerateSyncMethod]
        public Task<IReadOnlyList<double>> LogDetectorAsync(int numberOfPoints,
            GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The trigger edge and behaviour mode are forwarded as given. The logged values come
            // back as a read-only list.
            return opmModuleDelegate.LogDetectorAsync(numberOfPoints, gainRange, averagingTime, triggerEdge, triggerBehaviourMode, cancellationToken);
        }

        /// <summary>
        /// Logs the detector.
        /// </summary>
        /// <param name="numberOfPoints">The number of the points.</param>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <param name="gainRange">The gain range.</param>
        /// <param name="averagingTime">The averaging time.</param>
        [GenerateSyncMethod]
        public Task<IReadOnlyList<double>> LogDetectorAsync(int numberOfPoints, int wavelength,
            GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same as the overload above, with an explicit wavelength in nm added.
            return opmModuleDelegate.LogDetectorAsync(numberOfPoints, wavelength, gainRange, averagingTime, triggerEdge, triggerBehaviourMode, cancellationToken);
        }

        /// <summary>
        /// Send software trigger.
        /// </summary>
        [GenerateSyncMethod]
        public Task SendSoftwareTriggerAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // This is the software counterpart of a hardware edge for triggered logging.
            return opmModuleDelegate.SendSoftwareTriggerAsync(cancellationToken);
        }
        /// <summary>
        /// Read the optical power and return value, which is power, insertion loss or return loss.
        /// according to setting
        /// </summary>
        /// <returns>The value, which is power, insertion loss or return loss.</returns>
        [GenerateSyncMethod]
        public Task<double> ReadAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // What the result means (power, insertion loss or return loss) depends on the reading
            // mode set by SetReadingModeAsync.
            return powerMeterModuleDelegate.ReadAsync(cancellationToken);
        }

        /// <summary>
        /// Read the optical power and return value, which is power, insertion loss or return loss.
        /// according to setting
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <returns>The value, which is power, insertion loss or return loss.</returns>
        [GenerateSyncMethod]
        public Task<double> ReadAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.ReadAsync(wavelength, cancellationToken);
        }
        /// <summary>
        /// Read insertion loss (in dB).
        /// </summary>
        /// <returns>Insertion loss (in dB).</returns>
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Insertion loss is read relative to the reference set by SetILReferenceAsync or
            // acquired by ReferenceILAsync.
            return powerMeterModuleDelegate.ReadILAsync(cancellationToken);
        }

        /// <summary>
        /// Read insertion loss for given wavelength (in dB).
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <returns>Insertion loss for given wavelength (in dB).</returns>
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.ReadILAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// Read optical input power (in dBm).
        /// </summary>
        /// <returns>Optical input power (in dBm).</returns>
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The result is in dBm. ReadPowerInWattsAsync gives the same reading in watts.
            return powerMeterModuleDelegate.ReadPowerAsync(cancellationToken);
        }

        /// <summary>
        /// Read optical input power for given wavelength (in dBm).
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <returns>Optical input power for given wavelength (in dBm).</returns>
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.ReadPowerAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// Read optical input power (in watts).
        /// </summary>
        /// <returns>Optical input power (in watts).</returns>
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.ReadPowerInWattsAsync(cancellationToken);
        }

        /// <summary>
        /// Read optical input power for given wavelength (in watts).
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <returns>Optical input power for given wavelength (in watts).</returns>
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.ReadPowerInWattsAsync(wavelength, cancellationToken);
        }


        /// <summary>
        /// Acquire reference insertion loss (in dB).
        /// </summary>
        /// <returns>Reference insertion loss (in dB).</returns>
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // This acquires a new reference from the current input, while SetILReferenceAsync
            // writes a given value.
            return powerMeterModuleDelegate.ReferenceILAsync(cancellationToken);
        }

        /// <summary>
        /// Acquire reference insertion loss for given wavelength (in dB).
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <returns>Reference insertion loss for given wavelength (in dB).</returns>
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.ReferenceILAsync(wavelength, cancellationToken);
        }
        /// <summary>
        /// Sets averaging time (in milliseconds).
        /// </summary>
        /// <param name="averagingTime">Averaging time (in milliseconds).</param>
        [GenerateSyncMethod]
        public Task SetAveragingTimeAsync(double averagingTime, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The value is forwarded without checking it against MinimumAveragingTime or
            // MaximumAveragingTime in this class.
            return powerMeterModuleDelegate.SetAveragingTimeAsync(averagingTime, cancellationToken);
        }

        /// <summary>
        /// Sets specified gain range.
        /// </summary>
        /// <param name="gainRange">Gain range to set.</param>
        [GenerateSyncMethod]
        public Task SetGainRangeAsync(GainRange gainRange, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The range is forwarded without checking that it is one of GainRanges.
            return powerMeterModuleDelegate.SetGainRangeAsync(gainRange, cancellationToken);
        }

        /// <summary>
        /// Sets reference insertion loss (in dB).
        /// </summary>
        /// <param name="reference">Reference insertion loss (in dB).</param>
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(double reference, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The reference is in dB and applies to the current wavelength.
            return powerMeterModuleDelegate.SetILReferenceAsync(reference, cancellationToken);
        }

        /// <summary>
        /// Sets reference insertion loss for given wavelength (in dB).
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        /// <param name="reference">Reference insertion loss (in dB).</param>
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.SetILReferenceAsync(wavelength, reference, cancellationToken);
        }
        /// <summary>
        /// Sets specified reading mode.
        /// </summary>
        /// <param name="readingMode">Reading mode.</param>
        [GenerateSyncMethod]
        public Task SetReadingModeAsync(EReadingMode readingMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            // This changes how later ReadAsync results are interpreted.
            return powerMeterModuleDelegate.SetReadingModeAsync(readingMode, cancellationToken);
        }

        /// <summary>
        /// Sets specified resolution.
        /// </summary>
        /// <param name="resolution">Resolution.</param>
        [GenerateSyncMethod]
        public Task SetResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default(CancellationToken))
        {
            return powerMeterModuleDelegate.SetResolutionAsync(resolution, cancellationToken);
        }

        /// <summary>
        /// Sets the wavelength of the module (in nanometers [nm]).
        /// </summary>
        /// <param name="wavelength">Wavelength in nm.</param>
        [GenerateSyncMethod]
        public Task SetWavelengthAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The wavelength is forwarded without checking it against MinimumWavelength or
            // MaximumWavelength in this class.
            return moduleWithWavelengthRangeDelegate.SetWavelengthAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// Turn on auto gain range mode.
        /// </summary>
        [GenerateSyncMethod]
        public Task TurnOnAutoGainRangeModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Setting a fixed range with SetGainRangeAsync is the only other gain control offered
            // here.
            return powerMeterModuleDelegate.TurnOnAutoGainRangeModeAsync(cancellationToken);
        }
        #endregion

        #endregion
    }
}
