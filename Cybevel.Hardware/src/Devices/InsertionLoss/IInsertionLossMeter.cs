using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.InsertionLoss;

/// <summary>
/// References and readings are held per detector and per wavelength. ReadIL values are relative to
/// the reference set for that pair.
/// </summary>
[GenerateSyncMethods]
public interface IInsertionLossMeter : IDetectorDevice
{
    /// <summary>
    /// Queries the insertion loss reference setting on the specified detector at a certain wavelength.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <returns>[dB] Insertion loss reference of the specified detector at the specified wavelength, in decibels.</returns>
    Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the insertion loss reference setting on the specified detector at a certain wavelength.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <param name="reference">[dB] Insertion loss reference of the specified detector at the specified wavelength, in decibels.</param>
    Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the insertion loss reference on the specified detector at a certain wavelength, such that the displayed insertion loss on the specified detector will directly indicate the power relative to the reference.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <returns>[dB] Insertion loss reference of the specified detector at the specified wavelength, in decibels.</returns>
    Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the reference from this detector at the given wavelength. When
    /// applyReferenceToAllDetectors is true, the same reference is applied to every detector.
    /// </summary>
    Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the specified detector, relative to the insertion loss reference setting and in decibels.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <returns>[dB] Insertion loss of the specified detector at the specified wavelength, in decibels.</returns>
    Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the insertion loss reference setting on the specified detector at a certain wavelength.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <returns>[dB] Insertion loss reference of the specified detector at the specified wavelength, in decibels.</returns>
    double GetILReference(int detector, int wavelength);

    /// <summary>
    /// Sets the insertion loss reference setting on the specified detector at a certain wavelength.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <param name="reference">[dB] Insertion loss reference of the specified detector at the specified wavelength, in decibels.</param>
    void SetILReference(int detector, int wavelength, double reference);

    /// <summary>
    /// Sets the insertion loss reference on the specified detector at a certain wavelength, such that the displayed insertion loss on the specified detector will directly indicate the power relative to the reference.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <returns>[dB] Insertion loss reference of the specified detector at the specified wavelength, in decibels.</returns>
    double ReferenceIL(int detector, int wavelength);

    /// <summary>
    /// Blocking form of the overload that can apply the reference to all detectors.
    /// </summary>
    double ReferenceIL(int detector, int wavelength, bool applyReferenceToAllDetectors);

    /// <summary>
    /// Measures the power incident on the specified detector, relative to the insertion loss reference setting and in decibels.
    /// </summary>
    /// <param name="detector">The index of the detector (must be in the range [0, NumberOfDetectors - 1]).</param>
    /// <param name="wavelength">The wavelength at which to query the reference.</param>
    /// <returns>[dB] Insertion loss of the specified detector at the specified wavelength, in decibels.</returns>
    double ReadIL(int detector, int wavelength);
}
