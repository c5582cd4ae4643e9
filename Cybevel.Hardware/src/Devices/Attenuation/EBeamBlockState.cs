/*
 * Beam-block state of an attenuator module: Off is 0, On is 1.
 */
namespace Cybevel.Hardware.Devices.Attenuation;

public enum EBeamBlockState
{
    Off = 0,
    On = 1,
}
