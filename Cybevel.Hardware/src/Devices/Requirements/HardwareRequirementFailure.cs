namespace Cybevel.Hardware.Devices.Requirements;

/// <summary>
/// One hardware requirement that a device or system does not meet, with its reason and a
/// message for the user.
/// </summary>
/// <typeparam name="T">The enum type of the failure reasons.</typeparam>
public class HardwareRequirementFailure<T> where T : System.Enum
{
    public HardwareRequirementFailure(T reason, string message)
    {
        this.Reason = reason;
        this.Message = message;
    }

    public T Reason { get; private set; }

    public string Message { get; private set; }
}
