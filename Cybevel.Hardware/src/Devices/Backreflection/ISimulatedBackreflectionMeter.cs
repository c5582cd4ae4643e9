/*
 * Backreflection meter with settable minimum and maximum pairs for backreflection and its
 * reference, one pair per Configure method.
 */
namespace Cybevel.Hardware.Devices.Backreflection;

internal interface ISimulatedBackreflectionMeter : IBackreflectionMeter
{
    double BRMin { get; }

    double BRMax { get; }

    double BRReferenceMin { get; }

    double BRReferenceMax { get; }

    void ConfigureBR(double brMin, double brMax);

    void ConfigureBRReference(double brReferenceMin, double brReferenceMax);
}
