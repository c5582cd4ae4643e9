/*
 * Simulates a back-reflection meter for a parent device that must also be a switch controller. BR
 * readings are random values drawn evenly between configured bounds. Reference values are stored
 * per pairing of wavelength and the parent's current switch channels. Reference operations read
 * every switch's channel from the parent in order, then find or create the matching entry in an
 * in-memory list, and then return, regenerate or overwrite its value. Initialization and
 * wavelength checks go through a DeviceExceptionDelegate built on the parent, while identity,
 * detector, timeout and raw command members throw NotSupportedException. Each operation has an
 * async form and a hand-written sync form that share the same stored references, and short delays
 * stand in for instrument time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Backreflection
{
    [GenerateSyncMethods]
    internal class SimulatedBackreflectionMeterDelegate: ISimulatedBackreflectionMeter
    {
        /// <summary>
        /// A single generator created once and shared by ReadBR, GetBRReference and ReferenceBR in
        /// both their async and sync forms, so successive draws differ within one instance.
        /// </summary>
        private readonly Random random;
        /// <summary>
        /// The device this delegate serves; it is handed to DeviceExceptionDelegate, so
        /// initialization state and supported wavelengths come from the parent, not from this
        /// class.
        /// </summary>
        private readonly ISimulatedBackreflectionMeter parentDevice;
        /// <summary>
        /// The same object as parentDevice, seen as a switch controller; the channel of each of its
        /// switches forms part of the key of every stored reference.
        /// </summary>
        private readonly ISwitchController parentSwitchController;
        private readonly ICatalogProvider catalogProvider;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Holds at most one entry per wavelength and channel sequence, because every writer
        /// searches before adding. Lookup is a linear scan, so its cost grows with the number of
        /// distinct combinations used.
        /// </summary>
        private readonly List<BRReference> brReferences;

        public SimulatedBackreflectionMeterDelegate(ISimulatedBackreflectionMeter parentDevice, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.catalogProvider = catalogProvider;

            // Built before the cast below, so it exists even if the constructor then throws.
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            random = new Random();

            // Casting an object that does not implement ISwitchController raises
            // InvalidCastException, which is caught and replaced with an ArgumentException
            // carrying a localized message.
            try
            {
                parentSwitchController = (ISwitchController)this.parentDevice;
            }
            catch (Exception)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Parent backreflection meter must also be a switch controller."));
            }

            brReferences = new List<BRReference>();
        }

        /// <summary>
        /// Nothing here holds unmanaged resources; the generator and the reference list are
        /// released with the object.
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// Both BR bounds start at zero, so until ConfigureBR is called every ReadBR returns 0.
        /// </summary>
        public double BRMin { get; private set; }

        public double BRMax { get; private set; }

        /// <summary>
        /// Both reference bounds start at zero, so references generated before ConfigureBRReference
        /// have the value 0.
        /// </summary>
        public double BRReferenceMin { get; private set; }

        public double BRReferenceMax { get; private set; }

        /// <summary>
        /// Wavelength validation does not use this property; it goes through
        /// deviceExceptionDelegate against the parent.
        /// </summary>
        public List<int> Wavelengths => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public string Name => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public string SerialNumber => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public string Address => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public bool IsInitialized => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public int NumberOfDetectors => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public IReadOnlyList<DeviceDetector> Detectors => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        /// <summary>
        /// Explicit implementation for IDetectorDevice, whose Detectors list has a different
        /// element type than the public property above.
        /// </summary>
        IReadOnlyList<Modular.Modules.IModule> IDetectorDevice.Detectors => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        /// <summary>
        /// Equal bounds are accepted and make every reading that constant. For example,
        /// ConfigureBR(-60, -40) makes ReadBR return values from -60 up to but not including -40,
        /// since NextDouble never reaches 1.
        /// </summary>
        public void ConfigureBR(double brMin, double brMax)
        {
            if(brMin > brMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("BR minimum value must be less than BR maximum value."));
            }

            BRMin = brMin;
            BRMax = brMax;
        }

        /// <summary>
        /// New bounds only affect references created or regenerated afterwards; values already
        /// stored keep their old numbers.
        /// </summary>
        public void ConfigureBRReference(double brReferenceMin, double brReferenceMax)
        {
            if (brReferenceMin > brReferenceMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("BR reference minimum value must be less than BR reference maximum value."));
            }

            BRReferenceMin = brReferenceMin;
            BRReferenceMax = brReferenceMax;
        }

        public ETimeout GetTimeout() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public void SetTimeout(ETimeout timeout) => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        [GenerateSyncMethod]
        public Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the backreflection meter delegate.");
        }
        /// <summary>
        /// Only checks initialization and waits 100 ms; no stored state changes. A cancelled token
        /// ends the returned task as cancelled.
        /// </summary>
        [GenerateSyncMethod]
        public Task DarkBRDetectorAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return Task.Delay(100, cancellationToken);
        }
        [GenerateSyncMethod]
        public async Task<double> GetBRReferenceAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            // Channels are collected in the order of parentSwitchController.Switches, and
            // SequenceEqual compares them element by element. For example, switches at channels
            // [2, 5] match only an entry stored with [2, 5] and the same wavelength; [5, 2] or a
            // different switch count form a separate key.
            var currentChannels = new List<int>();
            foreach(var deviceSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(await parentSwitchController.GetSwitchChannelAsync(deviceSwitch.Index));
            }

            var reference = brReferences.FirstOrDefault(brReference => brReference.SwitchChannels.SequenceEqual(currentChannels) && brReference.Wavelength == wavelength);
            if(reference == null)
            {
                // Example: with reference bounds -70 and -50 and a NextDouble of 0.25, the value
                // is -70 + 0.25 × 20 = -65.
                reference = new BRReference(wavelength, currentChannels)
                {
                    Value = BRReferenceMin + random.NextDouble() * (BRReferenceMax - BRReferenceMin)
                };
                brReferences.Add(reference);
            }

            // The entry is already added before this wait, so cancelling here still leaves the new
            // reference stored.
            await Task.Delay(10, cancellationToken);

            return reference.Value;
        }
        [GenerateSyncMethod]
        public Task InitializeAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public Task<bool> PingAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public async Task<ReadingValue> ReadBRAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var br = BRMin + random.NextDouble() * (BRMax - BRMin);

            // Cancellation during this wait discards the value already drawn.
            await Task.Delay(100, cancellationToken);

            return new ReadingValue(br, ERangeStatus.InRange);
        }
        [GenerateSyncMethod]
        public async Task<double> ReferenceBRAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var currentChannels = new List<int>();
            foreach (var deviceSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(await parentSwitchController.GetSwitchChannelAsync(deviceSwitch.Index));
            }

            var reference = brReferences.FirstOrDefault(brReference => brReference.SwitchChannels.SequenceEqual(currentChannels) && brReference.Wavelength == wavelength);
            if (reference == null)
            {
                reference = new BRReference(wavelength, currentChannels);
                brReferences.Add(reference);
            }

            reference.Value = BRReferenceMin + random.NextDouble() * (BRReferenceMax - BRReferenceMin);

            // This wait does not take the cancellation token, so once the value is stored it
            // always runs the full 100 ms.
            await Task.Delay(100);

            return reference.Value;
        }
        [GenerateSyncMethod]
        public Task RefreshAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public Task ResetAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public async Task SetBRReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var currentChannels = new List<int>();
            foreach (var deviceSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(await parentSwitchController.GetSwitchChannelAsync(deviceSwitch.Index));
            }

            var brReference = brReferences.FirstOrDefault(existingReference => existingReference.SwitchChannels.SequenceEqual(currentChannels) && existingReference.Wavelength == wavelength);
            if(brReference == null)
            {
                brReference = new BRReference(wavelength, currentChannels);
                brReferences.Add(brReference);
            }

            // Overwrites any value produced earlier by GetBRReference or ReferenceBR for this key.
            brReference.Value = reference;

            await Task.Delay(10, cancellationToken);
        }
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");
        }
        
        /// <summary>
        /// The sync forms of unsupported operations throw just like their async counterparts.
        /// </summary>
        public void Uninitialize() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public void DarkAllDetectors() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public void DarkDetector(int detector) => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        public EDarkState GetDetectorDarkState(int detector) => throw new NotSupportedException("This is not supported for the backreflection meter delegate.");

        /// <summary>
        /// Blocks the calling thread for 100 ms instead of returning a task, matching the timing of
        /// DarkBRDetectorAsync.
        /// </summary>
        public void DarkBRDetector()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            Thread.Sleep(100);
        }

        /// <summary>
        /// Mirrors GetBRReferenceAsync but reads channels with the blocking GetSwitchChannel.
        /// Because both forms share brReferences, a change to the key or the draw in one must be
        /// made in the other, or the two paths will disagree.
        /// </summary>
        public double GetBRReference(int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var currentChannels = new List<int>();
            foreach (var deviceSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(parentSwitchController.GetSwitchChannel(deviceSwitch.Index));
            }

            var reference = brReferences.FirstOrDefault(brReference => brReference.SwitchChannels.SequenceEqual(currentChannels) && brReference.Wavelength == wavelength);
            if (reference == null)
            {
                reference = new BRReference(wavelength, currentChannels)
                {
                    Value = BRReferenceMin + random.NextDouble() * (BRReferenceMax - BRReferenceMin)
                };
                brReferences.Add(reference);
            }

            Thread.Sleep(10);

            return reference.Value;
        }

        public void Initialize() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public bool Ping() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        /// <summary>
        /// Same uniform draw and InRange status as ReadBRAsync, with a blocking 100 ms wait.
        /// </summary>
        public ReadingValue ReadBR(int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var br = BRMin + random.NextDouble() * (BRMax - BRMin);
            
            Thread.Sleep(100);

            return new ReadingValue(br, ERangeStatus.InRange);
        }

        /// <summary>
        /// Mirrors ReferenceBRAsync: it finds or creates the entry, then always redraws its value
        /// within the reference bounds.
        /// </summary>
        public double ReferenceBR(int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var currentChannels = new List<int>();
            foreach (var deviceSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(parentSwitchController.GetSwitchChannel(deviceSwitch.Index));
            }

            var reference = brReferences.FirstOrDefault(brReference => brReference.SwitchChannels.SequenceEqual(currentChannels) && brReference.Wavelength == wavelength);
            if (reference == null)
            {
                reference = new BRReference(wavelength, currentChannels);
                brReferences.Add(reference);
            }

            reference.Value = BRReferenceMin + random.NextDouble() * (BRReferenceMax - BRReferenceMin);

            Thread.Sleep(100);

            return reference.Value;
        }

        public void Refresh() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public void Reset() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        /// <summary>
        /// Mirrors SetBRReferenceAsync: it stores the given value unchanged for the current
        /// wavelength and channel sequence.
        /// </summary>
        public void SetBRReference(int wavelength, double reference)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var currentChannels = new List<int>();
            foreach (var deviceSwitch in parentSwitchController.Switches)
            {
                currentChannels.Add(parentSwitchController.GetSwitchChannel(deviceSwitch.Index));
            }

            var brReference = brReferences.FirstOrDefault(existingReference => existingReference.SwitchChannels.SequenceEqual(currentChannels) && existingReference.Wavelength == wavelength);
            if (brReference == null)
            {
                brReference = new BRReference(wavelength, currentChannels);
                brReferences.Add(brReference);
            }

            brReference.Value = reference;

            Thread.Sleep(10);
        }

        /// <summary>
        /// Raw command traffic is not simulated; Query, Write and Read always throw.
        /// </summary>
        public string Query(string command) => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public void Write(string command) => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

        public string Read() => throw new NotSupportedException("This is not supported for the simulated backreflection meter delegate.");

    }
}
