using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;

namespace Cybevel.Core.Messaging;

/// <summary>
/// Wraps an IMessenger so that sends are queued while suppressed and delivered in order on resume;
/// registration calls always pass straight through.
/// </summary>
public class SuppressibleMessenger : ISuppressibleMessenger
{
    private readonly IMessenger messenger;
    private bool suppressMessages = false;
    private readonly List<Action> queuedSends = new();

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
        var sends = queuedSends.ToArray();
        queuedSends.Clear();
        foreach (var send in sends)
        {
            send();
        }
    }

    /// <summary>
    /// Messages sent while suppressed are queued and delivered in order on resume.
    /// </summary>
    public void Send<TMessage>(TMessage message) where TMessage : class
    {
        if (suppressMessages)
        {
            queuedSends.Add(() => messenger.Send(message));
        }
        else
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
            // While suppressed the send is queued and the caller gets the message back.
            queuedSends.Add(() => messenger.Send(message, token));
            return message;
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
    /// Clears suppression and the queued sends as well as resetting the inner messenger, so
    /// registrations and the flag both start fresh.
    /// </summary>
    public void Reset()
    {
        suppressMessages = false;
        queuedSends.Clear();
        messenger.Reset();
    }
}
