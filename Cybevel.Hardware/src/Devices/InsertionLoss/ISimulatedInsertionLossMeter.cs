/*
 * Insertion loss meter with settable minimum and maximum pairs for insertion loss and its
 * reference, one pair per Configure method.
 */
namespace Cybevel.Hardware.Devices.InsertionLoss;

internal interface ISimulatedInsertionLossMeter : IInsertionLossMeter
{
    double ILMin { get; }

    double ILMax { get; }

    double ILReferenceMin { get; }

    double ILReferenceMax { get; }

    void ConfigureIL(double ilMin, double ilMax);

    void ConfigureILReference(double ilReferenceMin, double ilReferenceMax);
}
