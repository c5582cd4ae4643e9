using CommunityToolkit.Mvvm.Messaging;
using System;

namespace Cybevel.Core.Messaging;

/// <summary>
/// Wraps an IMessenger so that sends can be dropped while suppressed; registration calls always
/// pass straight through.
/// </summary>
public class SuppressibleMessenger : ISuppressibleMessenger
{
    private readonly IMessenger messenger;
    private bool suppressMessages = false;

    public SuppressibleMessenger(IMessenger messenger)
    {
        this.messenger = messenger;
    }

    public void SuppressMessages()
    {
        suppressMessages = true;
    }

    public void ResumeMessages()
    {
        suppressMessages = false;
    }

    /// <summary>
    /// Messages sent while suppressed are dropped, not queued, so nothing is delivered on resume.
    /// </summary>
    public void Send<TMessage>(TMessage message) where TMessage : class
    {
        if (!suppressMessages)
        {
            messenger.Send(message);
        }
    }

    public TMessage Send<TMessage, TToken>(TMessage message, TToken token)
        where TMessage : class
        where TToken : IEquatable<TToken>
    {
        if (suppressMessages)
        {
            // While suppressed the caller gets default, which is null for a class message, instead
            // of the message handlers have seen.
            return default!;
        }

        return messenger.Send(message, token);
    }

    public bool IsRegistered<TMessage, TToken>(object recipient, TToken token) where TMessage : class where TToken : IEquatable<TToken>
    {
        return messenger.IsRegistered<TMessage, TToken>(recipient, token);
    }

    public void Register<TRecipient, TMessage, TToken>(TRecipient recipient, TToken token, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class where TToken : IEquatable<TToken>
    {
        messenger.Register(recipient, token, handler);
    }

    public void UnregisterAll(object recipient)
    {
        messenger.UnregisterAll(recipient);
    }

    public void UnregisterAll<TToken>(object recipient, TToken token) where TToken : IEquatable<TToken>
    {
        messenger.UnregisterAll(recipient, token);
    }

    public void Unregister<TMessage, TToken>(object recipient, TToken token) where TMessage : class where TToken : IEquatable<TToken>
    {
        messenger.Unregister<TMessage, TToken>(recipient, token);
    }

    public void Cleanup()
    {
        messenger.Cleanup();
    }

    /// <summary>
    /// Clears suppression as well as resetting the inner messenger, so registrations and the flag
    /// both start fresh.
    /// </summary>
    public void Reset()
    {
        suppressMessages = false;
        messenger.Reset();
    }
}
