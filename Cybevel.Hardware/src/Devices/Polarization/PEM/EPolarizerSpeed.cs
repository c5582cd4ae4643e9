/*
 * Three speed settings for the polarizer, which IPEM lets callers read and set.
 */
namespace Cybevel.Hardware.Devices.Polarization.PEM;

public enum EPolarizerSpeed
{
  Speed_2_5Hz,
  Speed_5Hz,
  Speed_10Hz
}
