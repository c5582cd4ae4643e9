/*
 * Contract for a PEM device. It inherits power metering, back-reflection, darkable detectors, a
 * laser source, switching and fiber information. On top of these it adds PER and power-extrema
 * readings and control of a polarizer's on/off state, angle and speed. Every member it declares is
 * asynchronous and takes an optional cancellation token.
 */
namespace Cybevel.Hardware.Devices.Polarization.PEM;

using Backreflection;
using General;
using Power;
using Source;
using Switching;
using System.Threading;
using System.Threading.Tasks;

public interface IPEM
  : ICybevelDevice,
    IPowerMeter,
    IBackreflectionMeter,
    IDetectorDeviceWithDarking,
    ILaserSource,
    ISwitchController,
    IFiberDevice
{
  Task<PERReading> ReadPERAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

  Task<PowerExtremaReading> ReadPowerExtremaAsync(
    int detector, 
    int wavelength, 
    CancellationToken cancellationToken = default
  );

  Task TurnOnPolarizerAsync(CancellationToken cancellationToken = default);

  Task TurnOffPolarizerAsync(CancellationToken cancellationToken = default);

  Task<double> GetPolarizerAngleAsync(CancellationToken cancellationToken = default);

  Task SetPolarizerAngleAsync(double angle, CancellationToken cancellationToken = default);

  Task<EPolarizerSpeed> GetPolarizerSpeedAsync(CancellationToken cancellationToken = default);

  Task SetPolarizerSpeedAsync(EPolarizerSpeed speed, CancellationToken cancellationToken = default);
}
