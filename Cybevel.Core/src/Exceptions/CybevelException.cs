/*
 * Declares four exception types. One records a mismatch between a recorded and an actual argument
 * for a named method. Two ArgumentException subtypes cover hyperlink targets that are duplicated
 * or not found. The last is a public exception for missing resources. The first three are internal
 * to this assembly.
 */
using System;

namespace Cybevel.Core.Exceptions;

/// <summary>
/// Both constructors store the same method name and argument pair, and the second also chains an
/// inner exception. The properties are set only in these constructors.
/// </summary>
internal class ArgumentMismatchException : Exception
{
    public string MethodName { get; private set; }
    public object RecordedArgument { get; private set; }
    public object ActualArgument { get; private set; }

    public ArgumentMismatchException(string message, string methodName, object recordedArgument, object actualArgument)
        : base(message)
    {
        this.MethodName = methodName;
        this.RecordedArgument = recordedArgument;
        this.ActualArgument = actualArgument;
    }

    public ArgumentMismatchException(string message, Exception innerException, string methodName, object recordedArgument, object actualArgument)
        : base(message, innerException)
    {
        this.MethodName = methodName;
        this.RecordedArgument = recordedArgument;
        this.ActualArgument = actualArgument;
    }
}

/// <summary>
/// Because it derives from ArgumentException, handlers that catch ArgumentException also catch it.
/// </summary>
internal class DuplicateHyperlinkTargetException : ArgumentException
{
    public DuplicateHyperlinkTargetException(string message)
        : base(message)
    {
    }

    public DuplicateHyperlinkTargetException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

internal class HyperlinkTargetNotFoundException : ArgumentException
{
    public HyperlinkTargetNotFoundException(string message)
        : base(message)
    {
    }

    public HyperlinkTargetNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// Raised when a resource cannot be found.
/// </summary>
public class ResourceNotFoundException : Exception
{
    public ResourceNotFoundException(string message)
        : base(message)
    {
    }
}
