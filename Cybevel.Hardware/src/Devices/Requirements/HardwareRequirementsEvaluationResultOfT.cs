namespace Cybevel.Hardware.Devices.Requirements;

using System;
using System.Collections.Generic;

using Cybevel.Hardware.Devices.General;

/// <summary>
/// Represents the result of a hardware requirements evaluation for a device, with failure
/// reasons of type <typeparamref name="T"/>.
/// </summary>
public class HardwareRequirementsEvaluationResult<T> where T : Enum
{
    public HardwareRequirementsEvaluationResult(IDevice device,
                                                bool deviceMeetsRequirements,
                                                IReadOnlyList<HardwareRequirementFailure<T>> requirementFailures)
    {
        this.Device = device;
        this.DeviceMeetsRequirements = deviceMeetsRequirements;
        this.RequirementFailures = requirementFailures;
    }

    public IDevice Device { get; private set; }

    /// <summary>
    /// Taken as given; it is not checked against whether RequirementFailures is empty.
    /// </summary>
    public bool DeviceMeetsRequirements { get; private set; }

    public IReadOnlyList<HardwareRequirementFailure<T>> RequirementFailures { get; private set; }
}
