/*
 * Simulates a polarity meter that reports which output each channel is connected to. Callers set a
 * mapping of channels to outputs, a failure percentage and a mapping delay; mapping queries then
 * wait and return the configured answer, which a failure roll can randomly corrupt. Every query
 * first asks a DeviceExceptionDelegate to check initialization and channel ranges. The async
 * methods and their blocking copies share the same mapping, failure chance and Random instance,
 * and ConfigureMapping has to run before any mapping query because PolarityMapping starts out
 * null. Identity, network, timeout and raw-command members are not simulated and throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;

using Hardware.Generators.Attributes;

namespace Cybevel.Hardware.Devices.Polarity;

/// <summary>
/// The attribute and the region markers below tie the async methods to their blocking copies
/// further down, which keep the same bodies but use Thread.Sleep instead of Task.Delay.
/// </summary>
[GenerateSyncMethods]
internal class SimulatedPolarityMeterDelegate : ISimulatedPolarityMeter, IDisposable {
    #region copyToSyncImplementation       
    /// <summary>
    /// Used only in the constructor, to read the channel count and to build the exception delegate.
    /// </summary>
    private readonly ISimulatedPolarityMeter parentDevice;
    /// <summary>
    /// Runs the initialization and range checks at the start of every simulated operation that is
    /// supported.
    /// </summary>
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private readonly ICatalogProvider catalogProvider;

    private readonly Random random;
    /// <summary>
    /// The channel count that ConfigureMapping validates against. It is read from the parent once
    /// and afterwards changes only through UpdateInternalNumberOfChannels.
    /// </summary>
    private int internalNumberOfChannels;
    /// <summary>
    /// Delay in milliseconds before MapPolarity answers.
    /// </summary>
    private int mapPolarityDuration;
    public SimulatedPolarityMeterDelegate(ISimulatedPolarityMeter parentDevice, ICatalogProvider catalogProvider) : base() {
        this.parentDevice = parentDevice;
        this.catalogProvider = catalogProvider;
        deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

        // This class's own NumberOfChannels throws, so the parent's count is read here and kept
        // from then on.
        internalNumberOfChannels = parentDevice.NumberOfChannels;

        mapPolarityDuration = 2500;
        random = new Random();
    }
    /// <summary>
    /// Entry i is the output for channel i + 1, and null means that channel has no output. The list
    /// is null until ConfigureMapping succeeds.
    /// </summary>
    public IReadOnlyList<int?> PolarityMapping { get; private set; }
    /// <summary>
    /// A percentage from 0 to 100. At the default of 0 no failure roll can hit, because the roll is
    /// never below 1.
    /// </summary>
    public int FailureChance { get; private set; }
    /// <summary>
    /// The identity and status properties are not simulated here, and reading any of them throws.
    /// </summary>
    public int NumberOfChannels => throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    public string Name => throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    public string SerialNumber => throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    public string Address => throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    public bool IsInitialized => throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    public void ConfigureFailureChance(int failureChance) {
        // Both bounds are inclusive: 0 turns failures off and 100 makes every roll hit.
        if(failureChance < 0 || failureChance > 100) {
            throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid failure chance. Failure chance must be between 0 and 100. Failure chance: {0}.", failureChance));
        }
        FailureChance = failureChance;
    }
    public void ConfigureMapping(IEnumerable<int?> mapping) {
        // The sequence is enumerated three times (Count, foreach, ToList), and its length must
        // exactly match internalNumberOfChannels.
        if(mapping.Count() != internalNumberOfChannels) {
            throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid polarity mapping. The polarity mapping must have a mapping for each output."));
        }
        foreach(var output in mapping) {
            // A null entry passes because lifted comparisons with null are false. With 4 channels,
            // {2, null, 4, 1} is accepted and {0, 1, 2, 3} is rejected. Duplicate outputs are not
            // checked.
            if(output < 1 || output > internalNumberOfChannels  ) {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid polarity mapping. All output mappings must be null or between 1 and {0}. Output mapping: {1}.", internalNumberOfChannels, output));
            }
        }
        // Storing a copied list means later changes to the caller's sequence do not affect the
        // stored mapping.
        PolarityMapping = mapping.ToList();
    }
    /// <summary>
    /// No resources are held, so there is nothing to release.
    /// </summary>
    public void Dispose() {
    }
    public ETimeout GetTimeout() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void SetTimeout(ETimeout timeout) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task EnableDHCPAsync(CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task<IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task<string> GetHostnameAsync(CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task<IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task InitializeAsync() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public async Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default) {
        // Both checks run before the delay, so an invalid call fails at once instead of after
        // waiting.
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);
        await Task.Delay(500);
        int? result;
        // A channel past the end of the configured mapping reports no output and skips the failure
        // roll.
        if(channel > PolarityMapping.Count()) {
            result = null;
        } else {
            // Channels are 1-based and the list is 0-based.
            result = PolarityMapping[channel - 1];
            // The roll gives 1 to 100, so with FailureChance 30 it hits on 1 through 30, which is
            // 30 of the 100 values.
            if(random.Next(1, 101) <= FailureChance) {
                // random.Next(1, 3) returns 1 or 2. This splits a failure evenly between a wrong
                // output and a missing one. A single-entry mapping has no other output to give, so
                // its failure is always a missing one.
                if(random.Next(1, 3) == 1 && PolarityMapping.Count() > 1) {
                    // The loop keeps drawing until the output differs from the configured one, so
                    // a wrong answer is never the correct one by chance.
                    do {
                        // This draws an output from 1 to the mapping length. For example, with 4
                        // entries and a correct output of 2, it ends on 1, 3 or 4. If the
                        // configured entry is null, the first draw already differs, so the failure
                        // turns a missing output into a random one.
                        result = random.Next(1, PolarityMapping.Count() + 1);
                    } while (result == PolarityMapping[channel - 1]);
                } else {
                    result = null;
                }
            }
        }
        return result;
    }
    [GenerateSyncMethod]
    public async Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMNumberOfChannelsOutOfRange(numberOfChannels);
        // The wait is configurable through ConfigurePolarityMappingDuration, 2500 ms by default.
        await Task.Delay(mapPolarityDuration);
        return GeneratePolarityMapping(numberOfChannels);
    }
    /// <summary>
    /// GeneratePolarityMapping is public and repeats the checks, so calling it directly skips only
    /// the delay. It builds a list of exactly numberOfChannels entries.
    /// </summary>
    public IReadOnlyList<int?> GeneratePolarityMapping(int numberOfChannels) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMNumberOfChannelsOutOfRange(numberOfChannels);

        List<int?> result;
        var mapping = new List<int?>();

        // This copies the first min(numberOfChannels, mapping length) entries, and the next loop
        // pads the rest with null. For example, with mapping {3, 1, 2}, asking for 5 gives {3, 1,
        // 2, null, null} and asking for 2 gives {3, 1}.
        for (int index = 0; index < numberOfChannels && index < PolarityMapping.Count(); index++) {
            mapping.Add(PolarityMapping[index]);
        }

        for(int index = mapping.Count(); index < numberOfChannels; index++) {
            mapping.Add(null);
        }

        // Working on a copy keeps mapping unchanged, so the loop below can compare against it.
        result = mapping.ToList();

        if (random.Next(1, 101) <= FailureChance) {
            // The first pass applies between 1 and the list length operations. For example, 5
            // channels get 1 to 5 random swaps or deletions.
            RandomSwapOrDelete(result, random.Next(1, result.Count() + 1));
            // GeneratePolarityMapping can give back the configured mapping unchanged even when the
            // failure roll hits, because a swap may pick the same index twice or swap two equal
            // values, and deleting may hit an entry that is already null. This loop keeps adding
            // single operations until the result differs from the unmodified mapping, so a hit
            // always returns a wrong answer. If every entry is null, no swap or delete can change
            // the list, so the all-null mapping is returned as it is.
            while(result.SequenceEqual(mapping) && mapping.Any(output => output != null)) {
                // Each extra attempt adds only one operation, so the result stays as close as
                // possible to the mapping once it differs.
                RandomSwapOrDelete(result, 1);
            }
        }
        return result;
    }
    [GenerateSyncMethod]
    public Task<bool> PingAsync() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task RefreshAsync() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task ResetAsync() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task SetGatewayAsync(IPAddress address, CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task SetIPAddressAsync(IPAddress address, CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    /// <summary>
    /// Only initialization is checked, and nothing is recorded. The call just takes 50 ms.
    /// </summary>
    [GenerateSyncMethod]
    public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        await Task.Delay(50);
    }
    [GenerateSyncMethod]
    public async Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);
        await Task.Delay(50);
    }
    [GenerateSyncMethod]
    public async Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);
        await Task.Delay(50);
    }
    [GenerateSyncMethod]
    public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    [GenerateSyncMethod]
    public Task WriteAsync(string command, CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    #endregion copyToSyncImplementation

    [GenerateSyncMethod]
    public Task<string> ReadAsync(CancellationToken cancellationToken = default) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    /// <summary>
    /// Uninitializing is not simulated and always throws.
    /// </summary>
    public void Uninitialize() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    /// <summary>
    /// The value is not validated, and an already stored PolarityMapping is not rechecked. Only the
    /// next ConfigureMapping has to match the new count.
    /// </summary>
    public void UpdateInternalNumberOfChannels(int newInternalnumberOfChannels ) {
        internalNumberOfChannels = newInternalnumberOfChannels;
    }
    /// <summary>
    /// The duration is in milliseconds, and 0 is allowed, which makes MapPolarity return without
    /// waiting.
    /// </summary>
    public void ConfigurePolarityMappingDuration(int duration) {
        if(duration < 0) {
            throw new ArgumentException("Polarity mapping duration cannot be less than 0.");
        }
        mapPolarityDuration = duration;
    }
    /// <summary>
    /// Changes the list in place. Each operation is either a swap of two random indices, which may
    /// be the same index, or setting one random entry to null. Neither operation adds or removes
    /// entries, so reading the count once stays valid.
    /// </summary>
    private void RandomSwapOrDelete(List<int?> list, int numberOfOperations) {
        int? swapMemory;
        int firstIndex;
        int secondIndex;
        var count = list.Count();
        for(int i = 0; i < numberOfOperations; i++) {
            // random.Next(1, 3) gives 1 or 2, so swap and delete are equally likely.
            if(random.Next(1,3) == 1) {
                firstIndex = random.Next(0,count);
                secondIndex = random.Next(0,count);
                swapMemory = list[firstIndex];
                list[firstIndex] = list[secondIndex];
                list[secondIndex] = swapMemory;
            } else {
                firstIndex = random.Next(0,count);
                list[firstIndex] = null;
            }
        }
    }

    #region generatedSyncImplementation
    /// <summary>
    /// The blocking copies keep the async behavior: the members that are not supported throw the
    /// same exception.
    /// </summary>
    public void EnableDHCP() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public IPAddress GetGateway() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public string GetHostname() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public EInteractionMode GetInteractionMode() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public IPAddress GetIPAddress() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public int GetSubnetPrefixLength() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void Initialize() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    /// <summary>
    /// Same logic as MapOutputAsync but blocks the calling thread for 500 ms. It shares the same
    /// mapping, failure chance and Random.
    /// </summary>
    public int? MapOutput(int channel) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);
        Thread.Sleep(500);
        int? result;
        if(channel > PolarityMapping.Count()) {
            result = null;
        } else {
            result = PolarityMapping[channel - 1];
            if(random.Next(1, 101) <= FailureChance) {
                if(random.Next(1, 3) == 1 && PolarityMapping.Count() > 1) {
                    do {
                        result = random.Next(1, PolarityMapping.Count() + 1);
                    } while (result == PolarityMapping[channel - 1]);
                } else {
                    result = null;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Blocks the calling thread for the configured duration, then uses the same generation as the
    /// async version.
    /// </summary>
    public IReadOnlyList<int?> MapPolarity(int numberOfChannels) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMNumberOfChannelsOutOfRange(numberOfChannels);
        Thread.Sleep(mapPolarityDuration);
        return GeneratePolarityMapping(numberOfChannels);
    }
    public bool Ping() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void Refresh() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void Reset() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void SetGateway(IPAddress address) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void SetHostname(string hostname) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void SetInteractionMode(EInteractionMode interactionMode) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void SetIPAddress(IPAddress address) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void SetSubnetPrefixLength(int prefixLength) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    /// <summary>
    /// Blocking copy of TurnOffLaserAsync: it checks initialization and sleeps 50 ms.
    /// </summary>
    public void TurnOffLaser() {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        Thread.Sleep(50);
    }
    public void TurnOnFlashingVFLMode(int channel) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);
        Thread.Sleep(50);
    }
    public void TurnOnVFLMode(int channel) {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        deviceExceptionDelegate.ThrowExceptionIfPTMChannelOutOfRange(channel);
        Thread.Sleep(50);
    }
    public string Query(string command) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    public void Write(string command) {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    /// <summary>
    /// Reading is not simulated, in the blocking form as well.
    /// </summary>
    public string Read() {
        throw new NotSupportedException("This is not supported for the simulated polarity meter delegate.");
    }
    #endregion generatedSyncImplementation
}
