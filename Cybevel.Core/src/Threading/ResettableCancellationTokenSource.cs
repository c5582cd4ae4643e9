/*
 * Wraps a CancellationTokenSource that can be replaced with a fresh one after cancellation,
 * because a cancelled source cannot be reset. Tokens read before Reset stay tied to the old,
 * disposed source, so callers must read Token again after Reset.
 */
using System;
using System.Threading;

namespace Cybevel.Core.Threading
{
    public class ResettableCancellationTokenSource : IDisposable
    {
        private CancellationTokenSource internalCancellationTokenSource;

        public ResettableCancellationTokenSource()
        {
            internalCancellationTokenSource = new CancellationTokenSource();
        }

        public CancellationToken Token => internalCancellationTokenSource.Token;



        public void Cancel()
        {
            internalCancellationTokenSource.Cancel();
        }

        public void Dispose()
        {
            internalCancellationTokenSource.Dispose();
        }

        public void Reset()
        {
            // When no cancellation has been requested, Reset does nothing and existing tokens stay
            // live.
            if (internalCancellationTokenSource.IsCancellationRequested)
            {
                internalCancellationTokenSource.Dispose();
                internalCancellationTokenSource = new CancellationTokenSource();
            }
        }
    }
}
