/*
 * Holds the fixtures the other test files share. MessageRecorder registers a private recipient
 * object on a messenger, or on the process-wide default when none is passed, and only its Dispose
 * unregisters that recipient. TempDirectory and Secure give each test its own disposable folder
 * and a read-only SecureString built from plain text.
 */
global using Xunit;
using System.Security;
using CommunityToolkit.Mvvm.Messaging;

namespace Cybevel.Core.Tests;

/// <summary>
/// Tests that send or observe messages on WeakReferenceMessenger.Default run one after another.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class DefaultMessengerCollection
{
    public const string Name = "WeakReferenceMessenger.Default";
}

/// <summary>Collects every message of one type sent on a messenger until disposed.</summary>
internal sealed class MessageRecorder<T> : IDisposable where T : class
{
    private readonly IMessenger messenger;
    private readonly object recipient = new();
    private readonly List<T> messages = new();

    public MessageRecorder(IMessenger? messenger = null)
    {
        this.messenger = messenger ?? WeakReferenceMessenger.Default;
        // Adding and reading take the same lock, and Messages returns a copy, so a snapshot does
        // not change as later messages arrive.
        this.messenger.Register<T>(recipient, (_, message) => { lock (messages) messages.Add(message); });
    }

    public IReadOnlyList<T> Messages { get { lock (messages) return messages.ToList(); } }

    public void Dispose() => messenger.UnregisterAll(recipient);
}

internal sealed class TempDirectory : IDisposable
{
    /// <summary>
    /// Each instance gets its own uniquely named folder under the system temp path, and Dispose
    /// deletes it together with everything inside.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("cybevel-core-tests-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, recursive: true);
}

internal static class Secure
{
    public static SecureString String(string text)
    {
        var secure = new SecureString();
        foreach (char c in text) secure.AppendChar(c);
        secure.MakeReadOnly();
        return secure;
    }
}
