/*
 * Simulates a PEM device in software; the polarizer's angle, speed and on/off state are held in
 * fields. The constructor validates the wavelength, detector and switch counts and builds the
 * detector and switch lists. It then creates one helper delegate per capability and seeds the
 * measurement ranges through the Configure methods. Most members forward to those delegates. PER,
 * power-extrema and polarizer members are implemented here and return values drawn at random
 * inside the configured ranges after a Task.Delay. The polarizer starts on, so
 * TurnOffPolarizerAsync must run before the angle can be read or set.
 */
namespace Cybevel.Hardware.Devices.Polarization.PEM;

using Backreflection;
using Core.Localization;
using General;
using Power;
using Source;
using Switching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public class SimulatedPEM
  : SimulatedCybevelDevice,
    IPEM,
    ISimulatedBackreflectionMeter,
    ISimulatedPowerMeter,
    ISimulatedLaserSource
{
  /// <summary>
  /// Shared source for the starting polarizer angle and for every simulated PER, angle, IL and
  /// power-extrema value drawn in this class.
  /// </summary>
  private Random random;

  private List<int> wavelengths;
  private int numberOfDetectors;
  private IReadOnlyList<DeviceDetector> detectors;
  private List<DeviceSwitch> switches;
  private int numberOfOutputs;
  private FiberInformation fiber;

  /// <summary>
  /// One helper per capability; each is built with this device and the catalog provider, and the
  /// matching interface members forward to it.
  /// </summary>
  private SimulatedPowerMeterDelegate simulatedPowerMeterDelegate;
  private SimulatedDetectorDeviceDelegate simulatedDetectorDeviceDelegate;
  private SimulatedLaserSourceDelegate simulatedLaserSourceDelegate;
  private SimulatedSwitchControllerDelegate simulatedSwitchControllerDelegate;
  private SimulatedBackreflectionMeterDelegate simulatedBackreflectionMeterDelegate;
  /// <summary>
  /// Supplies the initialization, wavelength, detector and polarizer-angle checks used by the
  /// members below.
  /// </summary>
  private DeviceExceptionDelegate deviceExceptionDelegate;

  /// <summary>
  /// Polarizer state lives only in these fields; it starts on, at 2.5 Hz, with a random angle.
  /// </summary>
  private double polarizerAngle;
  private EPolarizerSpeed polarizerSpeed;
  private bool isPolarizerOn;

  /// <summary>
  /// Each argument check throws ArgumentException with a localized message, so an invalid count
  /// means no device object is returned. The optional fiber type and core size default to Unknown
  /// and are stored as given.
  /// </summary>
  internal SimulatedPEM(
    string serialNumber,
    IEnumerable<int> wavelengths,
    int numberOfDetectors,
    IEnumerable<int> switchChannelCounts,
    ICatalogProvider catalogProvider,
    Version firmwareVersion = null,
    EFiberType fiberType = EFiberType.Unknown,
    ECoreSize coreSize = ECoreSize.Unknown
  ) : base(serialNumber, catalogProvider, firmwareVersion)
  {
    random = new Random();

    // At most four wavelengths are accepted; the list is stored in Wavelengths only later, after
    // the delegates exist.
    if (wavelengths.Count() < 0 || wavelengths.Count() > 4)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "Invalid number of wavelengths. The simulated BRM must have between 1 and 4 wavelengths. Number of wavelengths: {0}.",
          wavelengths.Count()
        )
      );
    }

    // Zero detectors is accepted and yields an empty Detectors list.
    if (numberOfDetectors < 0)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "Invalid number of detectors. The simulated BRM must have 0 or more detectors. Number of detectors: {0}.",
          numberOfDetectors
        )
      );
    }

    var detectorsList = new List<DeviceDetector>();
    // Detectors are numbered from 1, so numberOfDetectors 3 gives detectors 1, 2 and 3;
    // DarkAllDetectorsAsync loops over the same numbers.
    for (byte i = 1; i <= numberOfDetectors; ++i)
    {
      detectorsList.Add(new DeviceDetector(i));
    }
    // Goes through the private setter, which casts to List<DeviceDetector>; any other
    // IReadOnlyList type would throw InvalidCastException there.
    Detectors = detectorsList;

    // One to three switch counts are required, and the first describes the output switch, switch
    // 0.
    if (switchChannelCounts.Count() < 1 || switchChannelCounts.Count() > 3)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "Invalid number of switches. The simulated BRM must have between 1 and 3 switches. Number of switches: {0}.",
          switchChannelCounts.Count()
        )
      );
    }
    Switches = new List<DeviceSwitch>();

    // Materialized once so the counts can be indexed by position.
    var switchChannels = switchChannelCounts.ToList();

    //Handle the output switch first because it is required and must have at least 1 channel.
    if (switchChannels[0] < 1 || switchChannels[0] > 2)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "Invalid switch channel count. The output switch (switch 0) must have between 1 and 2 channels. Number of channels: {0}.",
          switchChannels[0]
        )
      );
    }
    Switches.Add(new DeviceSwitch(0, switchChannels[0]));

    // Extra switches with a count of 0 are skipped, so positions in Switches can differ from
    // switch indexes. For example, counts [2, 0, 4] give switch 0 with 2 channels at position 0
    // and switch 2 with 4 channels at position 1.
    for (int i = 1; i < switchChannelCounts.Count(); ++i)
    {
      if (switchChannels[i] < 0)
      {
        throw new ArgumentException(
          catalogProvider.CurrentCatalog.GetString(
            "Invalid switch channel count. Switch {0} must have 0 or more channels. Number of channels: {1}.",
            i,
            switchChannels[i]
          )
        );
      }
      else if (switchChannels[i] > 0)
      {
        Switches.Add(new DeviceSwitch(i, switchChannels[i]));
      }
    }

    // Fiber details are fixed here; the setter is private.
    Fiber = new FiberInformation(fiberType, coreSize);

    // The delegates must exist before SetOutputSwitchIndex and the Configure calls below, which
    // all go through them; moving those calls above this point would reach null fields.
    this.simulatedPowerMeterDelegate = new(this, catalogProvider);
    this.simulatedDetectorDeviceDelegate = new(this, catalogProvider);
    this.simulatedLaserSourceDelegate = new(this, catalogProvider);
    this.simulatedSwitchControllerDelegate = new(this, catalogProvider);
    this.simulatedBackreflectionMeterDelegate = new(this, catalogProvider);

    this.deviceExceptionDelegate = new(this, catalogProvider);

    this.Wavelengths = wavelengths.ToList();
    this.NumberOfDetectors = numberOfDetectors;

    // The Switches getter skips the initialization check while creatingDevice is true, which lets
    // Switches[index] be read during construction. NumberOfOutputs is the channel count of the
    // switch found at that index.
    int index = new OutputSwitchIndexResolver().DetermineOuputSwitchIndex(this);
    this.simulatedLaserSourceDelegate.SetOutputSwitchIndex(index);
    this.NumberOfOutputs = this.Switches[index].NumberOfChannels;

    // With the polarizer on, GetPolarizerAngleAsync and SetPolarizerAngleAsync throw until
    // TurnOffPolarizerAsync has run.
    this.isPolarizerOn = true;
    this.polarizerSpeed = EPolarizerSpeed.Speed_2_5Hz;
    // NextDouble lies in [0, 1), so the start angle lies in [0, 360); a draw of 0.25 gives 90.
    this.polarizerAngle = random.NextDouble() * 360;

    //Configure ports (provide hard coded values because those come from other simulated devices)

    //From simulated Cybevel brm
    this.ConfigureIL(0, 0.15);
    this.ConfigureILReference(2, 5);
    this.ConfigurePower(-3.15, -3);
    this.ConfigureMonitorPower(-30, -30);
    this.ConfigureBRReference(-36, -35);
    this.ConfigureBR(-75, -65);

    // These ranges must pass the checks in ConfigureAngle and ConfigurePER, or construction fails
    // with ArgumentException.
    this.ConfigureAngle(0, 90);
    this.ConfigurePER(25, 30);

    // Ends construction mode; from here on the Switches getter also applies the initialization
    // check.
    creatingDevice = false;
  }

  /// <summary>
  /// Also inserted as {0} in the polarizer error messages.
  /// </summary>
  public override string Name => "PEM";

  /// <summary>
  /// Always false for this simulation, but still throws first if the device is uninitialized.
  /// </summary>
  public bool SupportsTurningOffLaser
  {
    get
    {
      deviceExceptionDelegate.ThrowExceptionIfUninitialized();

      return false;
    }
  }

  #region IDetectorDevice Members

  public int NumberOfDetectors
  {
    get
    {
      deviceExceptionDelegate.ThrowExceptionIfUninitialized();

      return this.numberOfDetectors;
    }
    private set
    {
      this.numberOfDetectors = value;
    }
  }

  public IReadOnlyList<DeviceDetector> Detectors
  {
    get
    {
      deviceExceptionDelegate.ThrowExceptionIfUninitialized();

      return this.detectors;
    }
    private set
    {
      this.detectors = (List<DeviceDetector>)value;
    }
  }

  /// <summary>
  /// Exposes the same list through the interface's IModule-typed member, which IReadOnlyList
  /// covariance allows without building a new list.
  /// </summary>
  IReadOnlyList<Cybevel.Hardware.Devices.Modular.Modules.IModule> IDetectorDevice.Detectors =>
    this.Detectors;

  #endregion IDetectorDevice Members

  #region ISwitchDevice Members
  /// <summary>
  /// Set once in the constructor from the resolved output switch's channel count.
  /// </summary>
  public int NumberOfOutputs
  {
    get
    {
      deviceExceptionDelegate.ThrowExceptionIfUninitialized();

      return this.numberOfOutputs;
    }
    private set
    {
      this.numberOfOutputs = value;
    }
  }

  #endregion ISwitchDevice Members

  #region Wavelength Devices Members

  /// <summary>
  /// Returns the stored list object itself, not a copy.
  /// </summary>
  public List<int> Wavelengths
  {
    get
    {
      deviceExceptionDelegate.ThrowExceptionIfUninitialized();

      return wavelengths;
    }
    private set { wavelengths = value; }
  }

  public List<DeviceSwitch> Switches
  {
    get
    {
      // If device is being initialized, allow access to switches, otherwise throw exception if not initialized.
      if (!creatingDevice)
      {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
      }

      return switches;
    }

    private set { switches = value; }
  }

  #endregion Wavelength Devices Members

  #region IFiberDevice Members

  public FiberInformation Fiber
  {
    get
    {
      deviceExceptionDelegate.ThrowExceptionIfUninitialized();

      return fiber;
    }
    private set { fiber = value; }
  }

  #endregion IFiberDevice Members

  /// <summary>
  /// These range properties read through to the delegates on each access, so they reflect the
  /// latest Configure call. Unlike the getters above, they do no initialization check.
  /// </summary>
  public double BRMin
  {
    get { return simulatedBackreflectionMeterDelegate.BRMin; }
  }

  public double BRMax
  {
    get { return simulatedBackreflectionMeterDelegate.BRMax; }
  }

  public double BRReferenceMin
  {
    get { return simulatedBackreflectionMeterDelegate.BRReferenceMin; }
  }

  public double BRReferenceMax
  {
    get { return simulatedBackreflectionMeterDelegate.BRReferenceMax; }
  }

  public double PowerMin
  {
    get { return this.simulatedPowerMeterDelegate.PowerMin; }
  }

  public double PowerMax
  {
    get { return this.simulatedPowerMeterDelegate.PowerMax; }
  }

  public double ILMin
  {
    get { return this.simulatedPowerMeterDelegate.ILMin; }
  }

  public double ILMax
  {
    get { return this.simulatedPowerMeterDelegate.ILMax; }
  }

  public double ILReferenceMin
  {
    get { return this.simulatedPowerMeterDelegate.ILReferenceMin; }
  }

  public double ILReferenceMax
  {
    get { return this.simulatedPowerMeterDelegate.ILReferenceMax; }
  }

  public double MonitorPowerMin
  {
    get { return this.simulatedLaserSourceDelegate.MonitorPowerMin; }
  }

  public double MonitorPowerMax
  {
    get { return this.simulatedLaserSourceDelegate.MonitorPowerMax; }
  }

  /// <summary>
  /// PER and angle ranges are stored on this class rather than in a delegate, and ReadPERAsync is
  /// the only member that draws from them.
  /// </summary>
  public double PERMin { get; private set; }
  public double PERMax { get; private set; }

  public double AngleMin { get; private set; }
  public double AngleMax { get; private set; }

  /// <summary>
  /// Equal bounds are allowed and make every simulated PER equal to that value.
  /// </summary>
  public void ConfigurePER(double perMin, double perMax)
  {
    if (perMin > perMax)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "PER minimum value must be less than PER maximum value."
        )
      );
    }

    this.PERMin = perMin;
    this.PERMax = perMax;
  }

  /// <summary>
  /// Both bounds must lie within 0 to 360 inclusive, and the minimum may not exceed the maximum.
  /// The checks run in that order, so (400, 10) fails on the minimum before the ordering is tested.
  /// </summary>
  public void ConfigureAngle(double angleMin, double angleMax)
  {
    if (angleMin < 0 || angleMin > 360)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "Angle minimum value out of range. Angle must be between 0 and 360."
        )
      );
    }

    if (angleMax < 0 || angleMax > 360)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "Angle maximum value out of range. Angle must be between 0 and 360."
        )
      );
    }

    if (angleMin > angleMax)
    {
      throw new ArgumentException(
        catalogProvider.CurrentCatalog.GetString(
          "Angle minimum value must be less than Angle maximum value."
        )
      );
    }

    this.AngleMin = angleMin;
    this.AngleMax = angleMax;
  }

  /// <summary>
  /// This and the switch, configure, dark, reference and laser members below forward unchanged to
  /// the capability delegates, which hold the related state and checks.
  /// </summary>
  public async Task ChangeOutputChannelAsync(
    int output,
    CancellationToken cancellationToken = default
  )
  {
    await simulatedLaserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
  }

  public async Task ChangeSwitchChannelAsync(
    int switchIndex,
    int channel,
    CancellationToken cancellationToken = default
  )
  {
    await simulatedSwitchControllerDelegate.ChangeSwitchChannelAsync(
      switchIndex,
      channel,
      cancellationToken
    );
  }

  public async Task ChangeMultipleSwitchesChannelsAsync(
    IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels,
    CancellationToken cancellationToken = default
  )
  {
    await simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(
      deviceSwitchesAndChannels,
      cancellationToken
    );
  }

  public void ConfigureBR(double brMin, double brMax)
  {
    simulatedBackreflectionMeterDelegate.ConfigureBR(brMin, brMax);
  }

  public void ConfigureBRReference(double brReferenceMin, double brReferenceMax)
  {
    simulatedBackreflectionMeterDelegate.ConfigureBRReference(brReferenceMin, brReferenceMax);
  }

  public void ConfigureIL(double ilMin, double ilMax)
  {
    simulatedPowerMeterDelegate.ConfigureIL(ilMin, ilMax);
  }

  public void ConfigureILReference(double ilReferenceMin, double ilReferenceMax)
  {
    simulatedPowerMeterDelegate.ConfigureILReference(ilReferenceMin, ilReferenceMax);
  }

  public void ConfigureMonitorPower(double monitorPowerMin, double monitorPowerMax)
  {
    simulatedLaserSourceDelegate.ConfigureMonitorPower(monitorPowerMin, monitorPowerMax);
  }

  public void ConfigurePower(double powerMin, double powerMax)
  {
    simulatedPowerMeterDelegate.ConfigurePower(powerMin, powerMax);
  }

  /// <summary>
  /// Darks detectors 1 to NumberOfDetectors one after another, then the back-reflection detector.
  /// An exception or cancellation stops the sequence and leaves the later detectors undarked. With
  /// zero detectors only the back-reflection detector is darked.
  /// </summary>
  public async Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
  {
    //Dark detectors
    for (int i = 1; i <= this.NumberOfDetectors; ++i)
    {
      await DarkDetectorAsync(i, cancellationToken);
    }

    //Dark BRM
    await DarkBRDetectorAsync(cancellationToken);
  }

  public Task DarkBRDetectorAsync(CancellationToken cancellationToken = default)
  {
    return simulatedBackreflectionMeterDelegate.DarkBRDetectorAsync(cancellationToken);
  }

  public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
  {
    return simulatedDetectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
  }

  public async Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default)
  {
    return await simulatedLaserSourceDelegate.GetActiveLaserAsync(cancellationToken);
  }

  public async Task<double> GetBRReferenceAsync(
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedBackreflectionMeterDelegate.GetBRReferenceAsync(
      wavelength,
      cancellationToken
    );
  }

  public Task<EDarkState> GetDetectorDarkStateAsync(
    int detector,
    CancellationToken cancellationToken = default
  )
  {
    return simulatedDetectorDeviceDelegate.GetDetectorDarkStateAsync(detector, cancellationToken);
  }

  public async Task<FactoryPowerReading> GetFactoryPowerAsync(
    int output,
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedLaserSourceDelegate.GetFactoryPowerAsync(
      output,
      wavelength,
      cancellationToken
    );
  }

  public async Task<double> GetILReferenceAsync(
    int detector,
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedPowerMeterDelegate.GetILReferenceAsync(
      detector,
      wavelength,
      cancellationToken
    );
  }

  public async Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
  {
    return await simulatedLaserSourceDelegate.GetOutputChannelAsync(cancellationToken);
  }

  public async Task<int> GetSwitchChannelAsync(
    int switchIndex,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedSwitchControllerDelegate.GetSwitchChannelAsync(
      switchIndex,
      cancellationToken
    );
  }

  public async Task<double> ReadBRAsync(
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedBackreflectionMeterDelegate.ReadBRAsync(wavelength, cancellationToken);
  }

  public async Task<double> ReadILAsync(
    int detector,
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedPowerMeterDelegate.ReadILAsync(detector, wavelength, cancellationToken);
  }

  public async Task<double> ReadMonitorPowerAsync(
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedLaserSourceDelegate.ReadMonitorPowerAsync(
      wavelength,
      cancellationToken
    );
  }

  public async Task<double> ReadPowerAsync(
    int detector,
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedPowerMeterDelegate.ReadPowerAsync(detector, wavelength, cancellationToken);
  }

  public async Task<double> ReferenceBRAsync(
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedBackreflectionMeterDelegate.ReferenceBRAsync(
      wavelength,
      cancellationToken
    );
  }

  public async Task<double> ReferenceILAsync(
    int detector,
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedPowerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
  }

  public async Task<double> ReferenceILAsync(
    int detector,
    int wavelength,
    bool applyReferenceToAllDetectors,
    CancellationToken cancellationToken = default
  )
  {
    return await simulatedPowerMeterDelegate.ReferenceILAsync(
      detector,
      wavelength,
      applyReferenceToAllDetectors,
      cancellationToken
    );
  }

  public async Task SetBRReferenceAsync(
    int wavelength,
    double reference,
    CancellationToken cancellationToken = default
  )
  {
    await simulatedBackreflectionMeterDelegate.SetBRReferenceAsync(
      wavelength,
      reference,
      cancellationToken
    );
  }

  public async Task SetILReferenceAsync(
    int detector,
    int wavelength,
    double reference,
    CancellationToken cancellationToken = default
  )
  {
    await simulatedPowerMeterDelegate.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
  }

  public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
  {
    await simulatedLaserSourceDelegate.TurnOffLaserAsync(cancellationToken);
  }

  public async Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
  {
    await simulatedLaserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);
  }

  /// <summary>
  /// The initialization check comes first, then InvalidOperationException if the polarizer is on.
  /// The angle is returned only after the delay, so a cancelled call returns no value.
  /// </summary>
  public async Task<double> GetPolarizerAngleAsync(CancellationToken cancellationToken = default)
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    if (this.isPolarizerOn)
    {
      throw new InvalidOperationException(
        catalogProvider.CurrentCatalog.GetString(
          "Cannot get {0} polarizer motor angle while polarizer motor is running.",
          this.Name
        )
      );
    }

    await Task.Delay(10, cancellationToken);

    return this.polarizerAngle;
  }

  /// <summary>
  /// Speed can be read whether the polarizer is on or off.
  /// </summary>
  public async Task<EPolarizerSpeed> GetPolarizerSpeedAsync(
    CancellationToken cancellationToken = default
  )
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    await Task.Delay(10, cancellationToken);

    return this.polarizerSpeed;
  }

  /// <summary>
  /// The checks run before any random draw: initialization, then wavelength, then detector. The
  /// polarizer state and stored angle play no part in the result.
  /// </summary>
  public async Task<PERReading> ReadPERAsync(
    int detector,
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
    deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

    // Each value is drawn on its own as min + NextDouble × (max − min); with PER 25 to 30 and a
    // draw of 0.4, PER is 27. Results lie in [min, max).
    double il = ILMin + (random.NextDouble() * (ILMax - ILMin));
    double per = PERMin + (random.NextDouble() * (PERMax - PERMin));
    double angle = AngleMin + (random.NextDouble() * (AngleMax - AngleMin));

    // If cancellation arrives during this delay, it throws before any reading is returned.
    await Task.Delay(1000, cancellationToken);

    return new PERReading(il, per, angle);
  }

  /// <summary>
  /// Draws two independent powers from the PowerMin to PowerMax range (−3.15 to −3 as configured in
  /// the constructor) instead of modelling a sweep.
  /// </summary>
  public async Task<PowerExtremaReading> ReadPowerExtremaAsync(
    int detector,
    int wavelength,
    CancellationToken cancellationToken = default
  )
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
    deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

    //Make power 1 and 2

    double power1 = PowerMin + (random.NextDouble() * (PowerMax - PowerMin));
    double power2 = PowerMin + (random.NextDouble() * (PowerMax - PowerMin));

    await Task.Delay(100, cancellationToken);

    // Passes the smaller draw first: draws −3.05 and −3.12 fail the test, so the reading is built
    // as (−3.12, −3.05).
    return power1 <= power2
      ? new PowerExtremaReading(power1, power2)
      : new PowerExtremaReading(power2, power1);
  }

  /// <summary>
  /// Validation runs in this order: initialization, the angle range through
  /// deviceExceptionDelegate, then polarizer state. The angle is stored only after the 200 ms
  /// delay, so cancelling keeps the previous angle.
  /// </summary>
  public async Task SetPolarizerAngleAsync(
    double angle,
    CancellationToken cancellationToken = default
  )
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    deviceExceptionDelegate.ThrowExceptionIfPolarizerMotorAngleOutOfRange(angle);

    if (this.isPolarizerOn)
    {
      throw new InvalidOperationException(
        catalogProvider.CurrentCatalog.GetString(
          "Cannot set {0} polarizer motor angle while polarizer motor is running.",
          this.Name
        )
      );
    }

    await Task.Delay(200, cancellationToken);

    this.polarizerAngle = angle;
  }

  /// <summary>
  /// Any speed value is stored, even while the polarizer is on; within this class only
  /// GetPolarizerSpeedAsync reads it back.
  /// </summary>
  public async Task SetPolarizerSpeedAsync(
    EPolarizerSpeed speed,
    CancellationToken cancellationToken = default
  )
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    await Task.Delay(10, cancellationToken);

    this.polarizerSpeed = speed;
  }

  /// <summary>
  /// Switching the polarizer off is what lets the angle getter and setter succeed. The flag changes
  /// only after the delay completes, and calling this while already off leaves it off.
  /// </summary>
  public async Task TurnOffPolarizerAsync(CancellationToken cancellationToken = default)
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    await Task.Delay(10, cancellationToken);

    this.isPolarizerOn = false;
  }

  /// <summary>
  /// After this completes, the angle getter and setter throw again until the next
  /// TurnOffPolarizerAsync.
  /// </summary>
  public async Task TurnOnPolarizerAsync(CancellationToken cancellationToken = default)
  {
    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

    await Task.Delay(10, cancellationToken);

    this.isPolarizerOn = true;
  }
}
