/*
 * Simulates a power meter that is also an insertion-loss meter, drawing each power and IL reading
 * uniformly from ranges set by the Configure methods. IL references are kept per detector,
 * wavelength and current switch-channel combination. The switch channels are read from the parent,
 * which must also be a switch controller, so a stored reference depends on the switch positions at
 * the moment of the call. Each read first runs the parent-bound checks for initialization,
 * wavelength and detector, then computes a value and waits briefly to mimic instrument latency.
 * Identity, connection, timeout and raw-command members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Core.Localization;
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Power
{
    /// <summary>
    /// Delegate class containing the simulated implementation of <see cref="ISimulatedPowerMeter"/>.
    /// </summary>
    [GenerateSyncMethods]
    internal partial class SimulatedPowerMeterDelegate : ISimulatedPowerMeter
    {
        /// <summary>
        /// Also used directly when a reference is applied to all detectors, because it supplies the
        /// detector indices.
        /// </summary>
        private readonly ISimulatedInsertionLossMeter parentDevice;
        /// <summary>
        /// The same object as parentDevice, seen through its switch-controller interface; it is the
        /// source of the channel list that keys every stored reference.
        /// </summary>
        private readonly ISwitchController parentSwitchController;
        private readonly ICatalogProvider catalogProvider;
        /// <summary>
        /// Built from parentDevice, so the initialization, wavelength and detector checks reflect
        /// the parent's state, not this delegate's.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// One instance per delegate, shared by every read and reference method, so values come
        /// from a single sequence for the delegate's lifetime.
        /// </summary>
        private readonly Random random;

        /// <summary>
        /// Holds at most one entry per detector, wavelength and switch-channel sequence, because
        /// each writer looks up before adding. Entries are only added or overwritten, never
        /// removed, so the list grows with each new switch state seen.
        /// </summary>
        private readonly List<ILReference> ilReferences;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatedPowerMeterDelegate"/> class.
        /// </summary>
        /// <param name="parentDevice">The parent device object.</param>
        /// <param name="catalogProvider">Catalog provider for resource localization.</param>
        public SimulatedPowerMeterDelegate(ISimulatedInsertionLossMeter parentDevice, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.catalogProvider = catalogProvider;
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

            random = new Random();

            try
            {
                // A parent of the wrong type throws InvalidCastException, which is reported as an
                // ArgumentException. A null parent is not caught here, because casting null to an
                // interface yields null without throwing.
                parentSwitchController = (ISwitchController)parentDevice;
            }
            catch (Exception)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Parent power meter must also be a switch controller."));
            }

            ilReferences = new List<ILReference>();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }

        /// <inheritdoc />
        public double PowerMin { get; private set; }

        /// <inheritdoc />
        public double PowerMax { get; private set; }

        /// <inheritdoc />
        public double ILMin { get; private set; }

        /// <inheritdoc />
        public double ILMax { get; private set; }

        /// <inheritdoc />
        public double ILReferenceMin { get; private set; }

        /// <inheritdoc />
        public double ILReferenceMax { get; private set; }

        /// <inheritdoc/>
        public int NumberOfDetectors => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc/>
        public IReadOnlyList<DeviceDetector> Detectors => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        /// <summary>
        /// Explicit implementation for IDetectorDevice, whose Detectors has a different element
        /// type than the public property. It throws as well.
        /// </summary>
        IReadOnlyList<Modular.Modules.IModule> IDetectorDevice.Detectors => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc />
        public List<int> Wavelengths => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc/>
        public string Name => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc/>
        public string SerialNumber => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc/>
        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc/>
        public string Address => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc/>
        public bool IsInitialized => throw new NotSupportedException("This is not supported for the simulated power meter delegate.");

        /// <inheritdoc/>
        public void ConfigureIL(double ilMin, double ilMax)
        {
            // Equal bounds are accepted and make every IL read return that exact value. Until this
            // is called both bounds are 0, so reads return 0.
            if (ilMin > ilMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("IL minimum value must be less than IL maximum value."));
            }

            // Example: ilMin 0.5 and ilMax 1.5 with a random draw of 0.25 give a reading of 0.5 +
            // 0.25 × 1.0 = 0.75.
            ILMin = ilMin;
            ILMax = ilMax;
        }

        /// <inheritdoc />
        public void ConfigureILReference(double ilReferenceMin, double ilReferenceMax)
        {
            // Only bounds the values generated by GetILReferenceAsync and ReferenceILAsync.
            // SetILReferenceAsync stores any value without checking it against this range.
            if (ilReferenceMin > ilReferenceMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("IL reference minimum value must be less than IL reference maximum value."));
            }

            ILReferenceMin = ilReferenceMin;
            ILReferenceMax = ilReferenceMax;
        }

        /// <inheritdoc />
        public void ConfigurePower(double powerMin, double powerMax)
        {
            // Power bounds carry no unit here; readings simply fall between them, and both are 0
            // until configured.
            if (powerMin > powerMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Power minimum value must be less than power maximum value."));
            }

            PowerMin = powerMin;
            PowerMax = powerMax;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            // Channels are collected in the order of the parent's Switches, so a reference matches
            // only if every switch is on the same channel in the same order.
            var currentChannels = new List<int>();
            foreach (var syntheticSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(await parentSwitchController.GetSwitchChannelAsync(syntheticSwitch.Index));
            }

            // The key is the full channel sequence plus detector and wavelength. Moving any one
            // switch therefore looks up a different reference.
            var reference = ilReferences.FirstOrDefault(ilReference => ilReference.SwitchChannels.SequenceEqual(currentChannels) && ilReference.Detector == detector && ilReference.Wavelength == wavelength);
            if (reference == null)
            {
                // The first lookup for a combination creates and stores a random value. Later
                // calls with the same switch state return that same value, so a reference stays
                // stable until ReferenceILAsync or SetILReferenceAsync changes it.
                reference = new ILReference(detector, wavelength, currentChannels)
                {
                    Value = ILReferenceMin + (random.NextDouble() * (ILReferenceMax - ILReferenceMin))
                };
                ilReferences.Add(reference);
            }

            // A cancellation here throws after any new reference has been stored, so the stored
            // value remains for the next call.
            await Task.Delay(10, cancellationToken);

            return reference.Value;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task InitializeAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        public ETimeout GetTimeout()
        {
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        public void SetTimeout(ETimeout timeout)
        {
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<bool> PingAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            // A fresh draw on every call, independent of any stored reference; IL reads do not
            // consult ilReferences.
            var il = ILMin + (random.NextDouble() * (ILMax - ILMin));

            await Task.Delay(100, cancellationToken);

            return il;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
        {
            // The list is created before validation but returned only when every detector passes.
            var ils = new List<double>();

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            foreach (var detector in detectors)
            {
                // Detectors are checked one at a time inside the loop, so an invalid detector
                // partway through throws and discards the values already drawn. An empty sequence
                // returns an empty list after the delay. Duplicate detectors each get their own
                // independent value.
                deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
                ils.Add(ILMin + (random.NextDouble() * (ILMax - ILMin)));
            }

            // One 100 ms delay covers the whole batch, whatever the number of detectors.
            await Task.Delay(100, cancellationToken);

            return ils;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
        {
            var powers = new List<double>();

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            foreach (var detector in detectors)
            {
                deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
                // Results keep the order of the detectors argument, one value per element.
                powers.Add(PowerMin + (random.NextDouble() * (PowerMax - PowerMin)));
            }

            await Task.Delay(100, cancellationToken);

            return powers;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            // Drawn before the delay, so cancellation discards an already computed value. No state
            // is changed by this method.
            var power = PowerMin + (random.NextDouble() * (PowerMax - PowerMin));

            await Task.Delay(100, cancellationToken);

            return power;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => await ReferenceILAsync(detector, wavelength, false, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            var currentChannels = new List<int>();
            foreach (var syntheticSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(await parentSwitchController.GetSwitchChannelAsync(syntheticSwitch.Index));
            }

            var reference = ilReferences.FirstOrDefault(ilReference => ilReference.SwitchChannels.SequenceEqual(currentChannels) && ilReference.Detector == detector && ilReference.Wavelength == wavelength);
            if (reference == null)
            {
                reference = new ILReference(detector, wavelength, currentChannels);
                ilReferences.Add(reference);
            }

            // Unlike GetILReferenceAsync, an existing reference is always overwritten with a new
            // draw, which is what re-referencing means here.
            reference.Value = ILReferenceMin + (random.NextDouble() * (ILReferenceMax - ILReferenceMin));

            if (applyReferenceToAllDetectors)
            {
                // Detector numbers are the parent's own detector indices. They are read from
                // parentDevice because this class's own Detectors property always throws.
                foreach (var detectorIndex in parentDevice.Detectors.Select(parentDetector => parentDetector.Index))
                {
                    // The target detector is skipped because its reference was just set. Each
                    // other detector goes through SetILReferenceAsync, which re-reads every switch
                    // channel and waits 10 ms. Example: with four parent detectors and detector 2
                    // as target, three calls run, adding about 30 ms before the final 100 ms
                    // delay.
                    if (detectorIndex != detector)
                    {
                        // Passing reference.Value makes every detector share the exact same value
                        // under the current switch state. Each copy is a separate ilReferences
                        // entry, so later changes to one do not touch the others.
                        await SetILReferenceAsync(detectorIndex, wavelength, reference.Value, cancellationToken);
                    }
                }
            }

            await Task.Delay(100, cancellationToken);

            // Returned after the delay. If cancelled, the new value and any copies made so far
            // stay stored.
            return reference.Value;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task RefreshAsync()
        {
            // Refresh and Reset are not simulated, so callers must not rely on them to clear
            // stored references.
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task ResetAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            var currentChannels = new List<int>();
            foreach (var syntheticSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(await parentSwitchController.GetSwitchChannelAsync(syntheticSwitch.Index));
            }

            // Overwrites a matching entry or adds a new one, so repeated calls with the same key
            // keep exactly one entry.
            var ilReference = ilReferences.FirstOrDefault(existingReference => existingReference.SwitchChannels.SequenceEqual(currentChannels) && existingReference.Detector == detector && existingReference.Wavelength == wavelength);
            if (ilReference == null)
            {
                ilReference = new ILReference(detector, wavelength, currentChannels);
                ilReferences.Add(ilReference);
            }

            // Stored as given, with no range check, so a value outside
            // ILReferenceMin..ILReferenceMax is kept and later returned by GetILReferenceAsync.
            ilReference.Value = reference;

            // The shorter 10 ms delay matches GetILReferenceAsync and keeps ReferenceILAsync fast
            // when it copies to many detectors.
            await Task.Delay(10, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            // Query, Write and Read throw because there is no command channel to simulate.
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }

        /// <inheritdoc />
        public void Uninitialize()
        {
            // Throws rather than resetting state, so stored references and configured ranges
            // persist for the delegate's lifetime.
            throw new NotSupportedException("This is not supported for the simulated power meter delegate.");
        }
    }
}
