using Cybevel.Hardware.Devices.Attenuation;
using Cybevel.Hardware.Devices.General;
using Hardware.Generators.Attributes;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Attenuation;

/// <summary>
/// An attenuator module with its own fibre and wavelength range. Attenuation values are in
/// decibels, capped by MaximumAttenuation.
/// </summary>
[GenerateSyncMethods]
public interface IAttenuatorModule : IModule, IFiberDevice, IDeviceWithWavelengthRange
{
    /// <summary>
    /// The hardware type of the attenuator module.
    /// </summary>
    EAttenuatorModuleType Type { get; }

    /// <summary>
    /// Gets the maximum attenuation value of this module.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    double MaximumAttenuation { get; }

    /// <summary>
    /// Queries the attenuation value for this specific attenuator module.
    /// </summary>
    /// <returns>[dB] The attenuation value of this attenuator module, in decibels.</returns>
    Task<double> GetAttenuationAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Changes the attenuation value for this specific attenuator module.
    /// </summary>
    /// <param name="attenuation">[dB] The new attenuation value of this attenuator module, in decibels.</param>
    Task ChangeAttenuationAsync(double attenuation, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the beam-block state of this module.
    /// </summary>
    Task<EBeamBlockState> GetBeamBlockStateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the beam-block state of this module.
    /// </summary>
    Task SetBeamBlockStateAsync(EBeamBlockState beamBlockState, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the attenuation value for this specific attenuator module.
    /// </summary>
    /// <returns>[dB] The attenuation value of this attenuator module, in decibels.</returns>
    double GetAttenuation();

    /// <summary>
    /// Changes the attenuation value for this specific attenuator module.
    /// </summary>
    /// <param name="attenuation">[dB] The new attenuation value of this attenuator module, in decibels.</param>
    void ChangeAttenuation(double attenuation);

    /// <summary>
    /// Gets the beam-block state of this module.
    /// </summary>
    EBeamBlockState GetBeamBlockState();

    /// <summary>
    /// Sets the beam-block state of this module.
    /// </summary>
    void SetBeamBlockState(EBeamBlockState beamBlockState);
}
