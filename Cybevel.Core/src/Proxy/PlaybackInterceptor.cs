/*
 * Replays recorded calls on a proxy instead of running a target. Each targeted call waits until
 * the head of the shared trace is a record for this interceptor's id and the called method, then
 * applies it: either it throws the recorded exception, or it writes the recorded out values into
 * the invocation, returns the recorded value and dequeues the record. Calls must therefore arrive
 * in the recorded order, and a call that arrives early polls every 50 milliseconds until earlier
 * calls have consumed their records. An empty trace makes a targeted call throw.
 */
using Castle.DynamicProxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Core.Proxy
{
    public class PlaybackInterceptor : ITargetedInterceptor
    {
        public PlaybackInterceptor(
            string id,
            CallTrace<CallRecord> callTrace,
            List<string> targetCalls = null)
        {
            this.id = id;
            this.callTrace = callTrace;
            TargetCalls = targetCalls != null ? targetCalls.ToList() : null;
        }

        public IReadOnlyList<string> TargetCalls { get; private set; }

        public void InterceptAsynchronous(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            // The async path is wrapped in a task, so the caller awaits both the wait and any
            // rethrown exception.
            invocation.ReturnValue = InternalInterceptAsynchronous(invocation);
        }

        private async Task InternalInterceptAsynchronous(IInvocation invocation)
        {
            await WaitForCallAsync(invocation);

            // The record stays in the trace while it is applied, so other waiting calls keep
            // seeing it at the head and cannot match until it is dequeued.
            var record = callTrace.Peek();

            PopCallAndThrowExceptionIfExceptionWasRecorded(record);
            LoadCallRecordArgumentsIntoInvocation(invocation, record);

            callTrace.Dequeue();
        }

        public void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            invocation.ReturnValue = InternalInterceptAsynchronous<TResult>(invocation);
        }

        private async Task<TResult> InternalInterceptAsynchronous<TResult>(IInvocation invocation)
        {
            await WaitForCallAsync(invocation);

            var record = callTrace.Peek();

            PopCallAndThrowExceptionIfExceptionWasRecorded(record);
            LoadCallRecordArgumentsIntoInvocation(invocation, record);

            callTrace.Dequeue();

            // The stored return value is cast directly to TResult, so it must already have that
            // runtime type.
            return (TResult)record.ReturnValue;
        }

        public void InterceptSynchronous(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            WaitForCall(invocation);

            var record = callTrace.Peek();

            PopCallAndThrowExceptionIfExceptionWasRecorded(record);
            LoadCallRecordArgumentsIntoInvocation(invocation, record);

            invocation.ReturnValue = record.ReturnValue;

            callTrace.Dequeue();
        }

        private async Task WaitForCallAsync(IInvocation invocation)
        {
            while (true)
            {
                // The count is checked on each pass, so a call that is waiting for its turn fails
                // as soon as the trace runs out.
                if (callTrace.Count == 0)
                {
                    throw new InvalidOperationException("No more recorded calls available for playback.");
                }

                if (ClaimHeadRecord(invocation))
                {
                    return;
                }

                // Task.Delay frees the thread while polling, whereas the synchronous WaitForCall
                // blocks its thread with Thread.Sleep.
                await Task.Delay(50);
            }
        }

        private void WaitForCall(IInvocation invocation)
        {
            while (true)
            {
                if (callTrace.Count == 0)
                {
                    throw new InvalidOperationException("No more recorded calls available for playback.");
                }

                if (ClaimHeadRecord(invocation))
                {
                    return;
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Claims the head record for this call when it matches this id and method and no earlier
        /// call has claimed it, so two overlapping calls never apply the same record.
        /// </summary>
        private bool ClaimHeadRecord(IInvocation invocation)
        {
            var record = callTrace.Peek();
            lock (claimLock)
            {
                // Example: two overlapping calls to the same method both see record R1 at the
                // head. The first claims it, and the second finds R1 already claimed and keeps
                // waiting until R1 is dequeued and R2 becomes the head. Each new claim replaces
                // the previous one, since only the head record can be claimed.
                if (record.Id == id && record.MethodName == invocation.Method.Name && !ReferenceEquals(record, claimedRecord))
                {
                    claimedRecord = record;
                    return true;
                }
            }

            return false;
        }

        private void PopCallAndThrowExceptionIfExceptionWasRecorded(CallRecord callRecord)
        {
            if (callRecord.ExceptionType != null)
            {
                // The record is removed before throwing, because the throw skips the dequeue at
                // the end of the calling method.
                callTrace.Dequeue();

                // The type is found by its full name across the loaded assemblies, with the first
                // match used, and is built with the recorded message as its only constructor
                // argument.
                var exception = Activator.CreateInstance(AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetType(callRecord.ExceptionType))
                    .Where(type => type != null)
                    .FirstOrDefault(),
                    callRecord.ExceptionMessage) as Exception;

                throw exception;
            }
        }

        private void LoadCallRecordArgumentsIntoInvocation(IInvocation invocation, CallRecord callRecord)
        {
            int[] argumentIndexes = CallRecordFactory.GetRecordedArgumentIndexes(invocation);
            // Only non-null entries are written, and those are the out parameters. Recorded
            // position i goes back to invocation index argumentIndexes[i], which skips
            // CancellationToken parameters. For (int a, CancellationToken ct, out string s) with
            // values [null, "x"], argument 2 becomes "x".
            for (int i = 0; i < callRecord.ArgumentValues.Length; i++)
            {
                if (callRecord.ArgumentValues[i] != null)
                {
                    invocation.SetArgumentValue(argumentIndexes[i], callRecord.ArgumentValues[i]);
                }
            }
        }

        private readonly string id;
        private readonly CallTrace<CallRecord> callTrace;
        private readonly object claimLock = new object();
        /// <summary>
        /// The last record claimed by any call on this interceptor, compared by reference against
        /// the head.
        /// </summary>
        private CallRecord claimedRecord;
    }
}
