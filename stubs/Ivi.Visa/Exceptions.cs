// Ivi.Visa replacement: the exceptions the callers catch.
namespace Ivi.Visa;

/// <summary>A VISA operation failed.</summary>
public class VisaException : Exception
{
    /// <summary>Creates the exception with a message.</summary>
    public VisaException(string message) : base(message) { }
}

/// <summary>A VISA read found no data within the session timeout.</summary>
public class IOTimeoutException : VisaException
{
    /// <summary>Creates the exception with a message.</summary>
    public IOTimeoutException(string message) : base(message) { }
}
