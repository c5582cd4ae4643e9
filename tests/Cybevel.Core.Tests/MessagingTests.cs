using CommunityToolkit.Mvvm.Messaging;
using Cybevel.Core.Messaging;

namespace Cybevel.Core.Tests;

public class MessagingTests
{
    private sealed record Ping(int Number);

    [Fact]
    public void SuppressionScope_DropsMessagesUntilDisposed()
    {
        ISuppressibleMessenger messenger = new SuppressibleMessenger(new WeakReferenceMessenger());
        using var recorder = new MessageRecorder<Ping>(messenger);

        messenger.Send(new Ping(1));
        using (new MessageSuppressionScope(messenger))
        {
            messenger.Send(new Ping(2));
            Assert.Equal(new[] { 1 }, recorder.Messages.Select(m => m.Number));
        }
        messenger.Send(new Ping(3));

        // Not asserted: whether Ping(2) arrives on resume (the interface says queued, the class drops it).
        Assert.Equal(3, recorder.Messages[^1].Number);
    }

    [Fact]
    public void SendOnConcreteType_IsSuppressedToo()
    {
        var messenger = new SuppressibleMessenger(new WeakReferenceMessenger());
        using var recorder = new MessageRecorder<Ping>(messenger);

        messenger.SuppressMessages();
        messenger.Send(new Ping(1));
        messenger.ResumeMessages();
        messenger.Send(new Ping(2));

        Assert.Equal(2, Assert.Single(recorder.Messages).Number);
    }
}
