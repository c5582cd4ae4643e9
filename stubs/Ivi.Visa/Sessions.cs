// Ivi.Visa replacement: the session interfaces the callers use (IVisaSession,
// IMessageBasedSession, IMessageBasedRawIO).
namespace Ivi.Visa;

/// <summary>A session to a VISA resource, as returned by <see cref="GlobalResourceManager.Open"/>.</summary>
public interface IVisaSession : IDisposable
{
}

/// <summary>A session to a message-based instrument.</summary>
public interface IMessageBasedSession : IVisaSession
{
    /// <summary>Whether a read ends after <see cref="TerminationCharacter"/>.</summary>
    bool TerminationCharacterEnabled { get; set; }

    /// <summary>The character that ends a read when <see cref="TerminationCharacterEnabled"/> is set.</summary>
    byte TerminationCharacter { get; set; }

    /// <summary>Stored only; this replacement raises no callbacks.</summary>
    bool SynchronizeCallbacks { get; set; }

    /// <summary>How long a read waits for data before it throws <see cref="IOTimeoutException"/>.</summary>
    int TimeoutMilliseconds { get; set; }

    /// <summary>Device clear: drops any reply not yet read.</summary>
    void Clear();

    /// <summary>Raw reads and writes.</summary>
    IMessageBasedRawIO RawIO { get; }
}

/// <summary>Raw reads and writes of a message-based session.</summary>
public interface IMessageBasedRawIO
{
    /// <summary>
    /// Returns up to <paramref name="count"/> bytes of the pending reply (stopping after the
    /// termination character when it is enabled). Waits up to the session timeout for data, then
    /// throws <see cref="IOTimeoutException"/>.
    /// </summary>
    byte[] Read(long count);

    /// <summary>Sends one message (one or more newline-ended commands) to the instrument.</summary>
    void Write(string message);
}
