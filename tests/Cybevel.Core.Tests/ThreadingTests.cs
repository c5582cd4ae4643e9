/*
 * Checks ResettableCancellationTokenSource and WPFSynchronizationService. The service tests run
 * inside a Nito.AsyncEx AsyncContext, which gives the test a single-threaded synchronization
 * context.
 */
using Cybevel.Core.Threading;
using Nito.AsyncEx;

namespace Cybevel.Core.Tests;

public class ThreadingTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    [Fact]
    public void ResettableSource_ResetAfterCancel_GivesFreshToken()
    {
        using var source = new ResettableCancellationTokenSource();
        var first = source.Token;

        source.Cancel();
        // Reset after Cancel swaps in a new source: the old token stays cancelled, and Token now
        // gives one that is not cancelled.
        source.Reset();

        Assert.True(first.IsCancellationRequested);
        Assert.False(source.Token.IsCancellationRequested);
    }

    [Fact]
    public void ResettableSource_ResetWithoutCancel_KeepsExistingTokensLive()
    {
        using var source = new ResettableCancellationTokenSource();
        var taken = source.Token;

        // Without an earlier cancel, Reset keeps the same source, so a later Cancel still reaches
        // the token taken before it.
        source.Reset();
        source.Cancel();

        Assert.True(taken.IsCancellationRequested);
    }

    [Fact]
    public void RunAsyncWithAsyncDelegate_CompletesAfterTheAsyncWork()
    {
        AsyncContext.Run(async () =>
        {
            ISynchronizationService service = new WPFSynchronizationService();
            bool done = false;

            // WaitAsync limits each await to ten seconds, so a stuck context fails the test
            // instead of hanging it.
            await service.RunAsync(async () => { await Task.Delay(50); done = true; }).WaitAsync(Timeout);

            Assert.True(done);
            Assert.Equal(7, await service.RunAsync(async () => { await Task.Delay(20); return 7; }).WaitAsync(Timeout));
        });
    }

    [Fact]
    public void RunAsync_FromAnotherThread_RunsOnTheCapturedContext()
    {
        AsyncContext.Run(async () =>
        {
            ISynchronizationService service = new WPFSynchronizationService();
            int contextThread = Environment.CurrentManagedThreadId;
            int ranOn = -1;

            // The delegate is queued from a thread-pool thread, yet it must run on the
            // AsyncContext thread that was current when the service was created.
            await Task.Run(() => service.RunAsync(() => { ranOn = Environment.CurrentManagedThreadId; })).WaitAsync(Timeout);

            Assert.Equal(contextThread, ranOn);
        });
    }
}
