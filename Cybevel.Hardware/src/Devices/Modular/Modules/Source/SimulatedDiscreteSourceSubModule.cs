/*
 * Simulates a discrete source submodule in memory with the same surface as the hardware-backed
 * one. Instead of sending commands, it keeps state, power level and absolute power in fields. Each
 * operation waits 25 milliseconds before reading or writing its field, mimicking a device round
 * trip. The starting power level comes from a generator seeded from the parent module's and this
 * submodule's indexes, so the same layout yields the same starting values on each run.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
///     Simulated source submodule for a discrete tunable source (such as SWS-1x)
/// </summary>
[GenerateSyncMethods]
public partial class SimulatedDiscreteSourceSubModule : IDiscreteSourceSubModule
{
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    /// <summary>
    /// Seeded per submodule in the constructor and drawn from only once, there.
    /// </summary>
    private readonly Random                  random;

    private int               index;
    private FiberInformation  fiber;
    private int               wavelength;
    private double            setPower;
    private double            absolutePower;
    /// <summary>
    /// Starts at the enum's default value until a turn on or turn off call sets it; absolutePower
    /// likewise starts at 0 until set.
    /// </summary>
    private ESourceState state;

    internal SimulatedDiscreteSourceSubModule(IDevice parentDevice, ISourceModule parentModule,
        int index, int wavelength, FiberInformation fiber, ICatalogProvider catalogProvider)
    {
        deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

        Index = index;
        Wavelength = wavelength;
        Fiber = fiber;

        // Simulate a unique wavelength/power by using a seed such as 1, 13, 21
        random = new Random((parentModule.Index * 10) + index);
        // NextDouble returns a value in [0, 1), so the starting power level falls in [0, 100).
        setPower = random.NextDouble() * 100;
    }

    public int Index
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return index;
        }
        private set => index = value;
    }

    public int Wavelength
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return wavelength;
        }
        private set => wavelength = value;
    }

    public FiberInformation Fiber
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return fiber;
        }
        private set => fiber = value;
    }
    
    [GenerateSyncMethod]
    public async Task<ESourceState> GetSourceStateAsync(CancellationToken cancellationToken = default)
    {
        await Task.Delay(25);
        return state;
    }

    [GenerateSyncMethod]
    public async Task<double> GetPowerLevelAsync(CancellationToken cancellationToken = default)
    {
        await Task.Delay(25);
        return setPower;
    }

    [GenerateSyncMethod]
    public async Task SetPowerLevelAsync(double power, CancellationToken cancellationToken = default)
    {
        await Task.Delay(25);
        // Stored exactly as given with no range check, so GetPowerLevelAsync returns the last
        // value set.
        setPower = power;
    }

    [GenerateSyncMethod]
    public async Task<double> GetAbsolutePowerAsync(CancellationToken cancellationToken = default)
    {
        await Task.Delay(25);
        // Absolute power is stored apart from the relative power level.
        return absolutePower;
    }

    [GenerateSyncMethod]
    public async Task SetAbsolutePowerAsync(double power, CancellationToken cancellationToken = default)
    {
        await Task.Delay(25);
        absolutePower = power;
    }

    [GenerateSyncMethod]
    public async Task TurnOffSourceAsync(CancellationToken cancellationToken = default)
    {
        await Task.Delay(25);
        state = ESourceState.Off;
    }

    [GenerateSyncMethod]
    public async Task TurnOnSourceAsync(CancellationToken cancellationToken = default)
    {
        await Task.Delay(25);
        state = ESourceState.On;
    }
}
