/*
 * Holds the outcome of checking a device against hardware requirements, keeping the failures in
 * two parallel lists: plain message strings and typed failures carrying an
 * ERDPRequirementFailureReason. Whichever constructor is used, the list not supplied is built from
 * the one that was, so both keep the same count and order.
 */
namespace Cybevel.Hardware.Devices.Requirements;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity;

/// <summary>
/// Represents the result of a hardware requirements evaluation for a device.
/// </summary>
public class HardwareRequirementsEvaluationResult
{
    [Obsolete("Use the constructor that takes requirementFailures instead.", error: false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public HardwareRequirementsEvaluationResult(IDevice device,
                                                bool deviceMeetsRequirements,
                                                IReadOnlyList<string> requirementFailureDetails)
    {
        this.Device = device;
        // Stored exactly as passed; it is not checked against whether the failure list is empty.
        this.DeviceMeetsRequirements = deviceMeetsRequirements;
        this.RequirementFailureDetails = requirementFailureDetails;
        // Each legacy string becomes a failure with reason Unspecified, so two details yield two
        // Unspecified failures carrying those messages.
        this.RequirementFailures = this.RequirementFailureDetails.Select(
                detail => new HardwareRequirementFailure<ERDPRequirementFailureReason>(
                    ERDPRequirementFailureReason.Unspecified,
                    detail)).ToList().AsReadOnly();
    }

    public HardwareRequirementsEvaluationResult(IDevice device,
                                                bool deviceMeetsRequirements,
                                                IReadOnlyList<HardwareRequirementFailure<ERDPRequirementFailureReason>> requirementFailures)
    {
        this.Device = device;
        this.DeviceMeetsRequirements = deviceMeetsRequirements;
        this.RequirementFailures = requirementFailures;
        // Each failure's Message fills the legacy list; a null list makes Select throw
        // ArgumentNullException.
        this.RequirementFailureDetails = this.RequirementFailures.Select(
                failure => failure.Message).ToList().AsReadOnly();
    }

    public IDevice Device { get; private set; }

    public bool DeviceMeetsRequirements { get; private set; }

    [Obsolete("Use RequirementFailures property instead.", error: false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IReadOnlyList<string> RequirementFailureDetails { get; private set; }

    public IReadOnlyList<HardwareRequirementFailure<ERDPRequirementFailureReason>> RequirementFailures { get; private set; }
}
