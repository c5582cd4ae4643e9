/*
 * Exercises SuppressibleMessenger, which holds messages back while suppressed and delivers them in
 * send order once resumed. Suppression is driven both by MessageSuppressionScope and by direct
 * SuppressMessages and ResumeMessages calls.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cybevel.Core.Messaging;

namespace Cybevel.Core.Tests;

public class MessagingTests
{
    private sealed record Ping(int Number);

    [Fact]
    public void SuppressionScope_QueuesMessagesUntilDisposed()
    {
        ISuppressibleMessenger messenger = new SuppressibleMessenger(new WeakReferenceMessenger());
        using var recorder = new MessageRecorder<Ping>(messenger);

        messenger.Send(new Ping(1));
        using (new MessageSuppressionScope(messenger))
        {
            var ping2 = new Ping(2);
            // Even while it is suppressed, Send hands back the same message instance it was given.
            Assert.Same(ping2, messenger.Send(ping2));
            messenger.Send(new Ping(3));
            Assert.Equal(new[] { 1 }, recorder.Messages.Select(m => m.Number));
        }
        // After the scope ends and ResumeMessages runs, the queued pings 2 and 3 arrive in order,
        // ahead of ping 4.
        messenger.ResumeMessages();
        messenger.Send(new Ping(4));

        Assert.Equal(new[] { 1, 2, 3, 4 }, recorder.Messages.Select(m => m.Number));
    }

    [Fact]
    public void SendOnConcreteType_IsSuppressedToo()
    {
        // The messenger is held as the concrete class, not the interface, so this checks that the
        // class's own Send also honors suppression.
        var messenger = new SuppressibleMessenger(new WeakReferenceMessenger());
        using var recorder = new MessageRecorder<Ping>(messenger);

        messenger.SuppressMessages();
        messenger.Send(new Ping(1));
        Assert.Empty(recorder.Messages);
        messenger.ResumeMessages();
        messenger.Send(new Ping(2));

        Assert.Equal(new[] { 1, 2 }, recorder.Messages.Select(m => m.Number));
    }
}
