/*
 * Suppresses a messenger for the life of a using block. Construction calls SuppressMessages, and
 * Dispose calls ResumeMessages.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;

namespace Cybevel.Core.Messaging;

public class MessageSuppressionScope : IDisposable
{
    private readonly ISuppressibleMessenger messenger;

    public MessageSuppressionScope(ISuppressibleMessenger messenger)
    {
        this.messenger = messenger;
        this.messenger.SuppressMessages();
    }

    public void Dispose()
    {
        messenger.ResumeMessages();
    }
}
