using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules.Attenuation;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Attenuation;

/// <summary>
/// A modular attenuator controller that is addressed by module index. Each module method below
/// mirrors the same operation on the matching IAttenuatorModule in Modules.
/// </summary>
[GenerateSyncMethods]
public interface IOVA : ICybevelDevice, IModuleController, IDevice<EOVAModel>
{
    /// <summary>
    /// This hides IModuleController.Modules with an attenuator-typed list. Callers that hold the
    /// base interface get the IModule view.
    /// </summary>
    IReadOnlyList<IAttenuatorModule> Modules { get; }

    /// <summary>
    /// Changes attenuation value for each module.
    /// </summary>
    /// <param name="attenuation">[dB] An attenuation value, 0.1 - 0.01 dB unit.</param>
    Task ChangeAllModuleAttenuationsAsync(double attenuation, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the attenuation setting of the specified attenuator module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <returns>The attenuation of the attenuator module, in decibels.</returns>
    Task<double> GetModuleAttenuationAsync(int moduleIndex, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the attenuation setting of the specified attenuator module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="att">The new attenuation setting of the attenuator module, in decibels.</param>
    Task ChangeModuleAttenuationAsync(int moduleIndex, double att, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets a smoothing parameter.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="index">Parameter number (0-3)</param>
    /// <param name="value">Parameter value (0 - 100)(0: None, 1: Middle, 2: High, 3: Highest)</param>
    Task SetModuleCalibrationAsync(int moduleIndex, int index, int value, CancellationToken cancellationToken = default);

    /// <summary>
    /// Moves the steper-motor of manual variable attenuator MODULE (M301TVA or M302TVA) by the specified number of steps.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="step">-999 - +999 step. Positive value is transmitting direction.</param>
    Task MoveModuleStepAsync(int moduleIndex, int step, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the beam-block state for the specified attenuator module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="beamBlockState">Beam-block state</param>
    Task SetModuleBeamBlockStateAsync(int moduleIndex, EBeamBlockState beamBlockState, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the beam-block state for the specified attenutor module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <returns>The beam-block state of the attenuator module.</returns>
    Task<EBeamBlockState> GetModuleBeamBlockStateAsync(int moduleIndex, CancellationToken cancellationToken = default);

    /// <summary>
    /// Changes attenuation value for each module.
    /// </summary>
    /// <param name="attenuation">[dB] An attenuation value, 0.1 - 0.01 dB unit.</param>
    void ChangeAllModuleAttenuations(double attenuation);

    /// <summary>
    /// Reads the attenuation setting of the specified attenuator module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <returns>The attenuation of the attenuator module, in decibels.</returns>
    double GetModuleAttenuation(int moduleIndex);

    /// <summary>
    /// Updates the attenuation setting of the specified attenuator module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="att">The new attenuation setting of the attenuator module, in decibels.</param>
    void ChangeModuleAttenuation(int moduleIndex, double att);

    /// <summary>
    /// Sets a smoothing parameter.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="index">Parameter number (0-3)</param>
    /// <param name="value">Parameter value (0 - 100)(0: None, 1: Middle, 2: High, 3: Highest)</param>
    void SetModuleCalibration(int moduleIndex, int index, int value);

    /// <summary>
    /// Moves the steper-motor of manual variable attenuator MODULE (M301TVA or M302TVA) by the specified number of steps.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="step">-999 - +999 step. Positive value is transmitting direction.</param>
    void MoveModuleStep(int moduleIndex, int step);

    /// <summary>
    /// Sets the beam-block state for the specified attenuator module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <param name="beamBlockState">Beam-block state</param>
    void SetModuleBeamBlockState(int moduleIndex, EBeamBlockState beamBlockState);

    /// <summary>
    /// Gets the beam-block state for the specified attenutor module.
    /// </summary>
    /// <param name="moduleIndex">The index of the module (must be in the range [0, NumberOfModules - 1]).</param>
    /// <returns>The beam-block state of the attenuator module.</returns>
    EBeamBlockState GetModuleBeamBlockState(int moduleIndex);
}
