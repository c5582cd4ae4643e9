/*
 * Holds the outcome of checking a system of several devices against hardware requirements: the
 * subdevices, an overall pass flag and the failure list, all set only by the constructor.
 */
namespace Cybevel.Hardware.Devices.Requirements;

using System;
using System.Collections.Generic;

using Cybevel.Hardware.Devices.General;

/// <summary>
/// Represents the result of a hardware requirements evaluation for a system of several devices.
/// </summary>
public class SystemHardwareRequirementsEvaluationResult<T> where T : Enum
{
    public SystemHardwareRequirementsEvaluationResult(IReadOnlyList<IDevice> subdevices,
                                                      bool systemMeetsRequirements,
                                                      IReadOnlyList<HardwareRequirementFailure<T>> requirementFailures)
    {
        this.Subdevices = subdevices;
        // The flag is stored as passed in; nothing here derives it from requirementFailures or
        // checks it against that list.
        this.SystemMeetsRequirements = systemMeetsRequirements;
        this.RequirementFailures = requirementFailures;
    }

    public IReadOnlyList<IDevice> Subdevices { get; private set; }

    public bool SystemMeetsRequirements { get; private set; }

    public IReadOnlyList<HardwareRequirementFailure<T>> RequirementFailures { get; private set; }
}
