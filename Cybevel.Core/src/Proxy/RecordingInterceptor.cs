/*
 * Wraps calls to a real target and appends a CallRecord to the shared trace for each targeted
 * call, holding either the return value or the exception thrown. Every call proceeds to the target
 * whether it is targeted or not, and targeting only decides what is recorded. Records are added
 * when a call finishes, not when it starts, so overlapping async calls enter the trace in
 * completion order, which is the order replay then expects.
 */
using Castle.DynamicProxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cybevel.Core.Proxy
{
    public class RecordingInterceptor : ITargetedInterceptor
    {
        public RecordingInterceptor(
            string id,
            CallTrace<CallRecord> callTrace,
            List<string> targetCalls = null)
        {
            this.id = id;
            this.callTrace = callTrace;
            TargetCalls = targetCalls != null ? targetCalls.ToList() : null;

            callRecordFactory = new CallRecordFactory();
        }

        public IReadOnlyList<string> TargetCalls { get; private set; }

        public void InterceptSynchronous(IInvocation invocation)
        {
            try
            {
                invocation.Proceed();

                // Recorded after Proceed, so out parameters and the return value are final.
                AddCallToTraceIfTargeted(invocation, invocation.ReturnValue);
            }
            catch (Exception e)
            {
                AddExceptionToTraceIfTargeted(invocation, e);
                // The exception is recorded and then rethrown unchanged, so callers see the same
                // failure they would see without the interceptor.
                throw;
            }
        }

        public void InterceptAsynchronous(IInvocation invocation)
        {
            // Returning a wrapping task means the record is written only after the target's task
            // completes.
            invocation.ReturnValue = InternalInterceptAsynchronous(invocation);
        }

        private async Task InternalInterceptAsynchronous(IInvocation invocation)
        {
            try
            {
                invocation.Proceed();

                // Awaiting rethrows a faulted task's exception here, so failures in the async work
                // are recorded as well as synchronous throws from Proceed.
                await (Task)invocation.ReturnValue;

                // A plain Task has no result, so the record stores null.
                AddCallToTraceIfTargeted(invocation, null);
            }
            catch (Exception e)
            {
                AddExceptionToTraceIfTargeted(invocation, e);
                throw;
            }
        }

        public void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            invocation.ReturnValue = InternalInterceptAsynchronous<TResult>(invocation);
        }

        private async Task<TResult> InternalInterceptAsynchronous<TResult>(IInvocation invocation)
        {
            TResult result;

            try
            {
                invocation.Proceed();

                // The awaited result is both recorded and handed back to the caller unchanged.
                result = await (Task<TResult>)invocation.ReturnValue;

                AddCallToTraceIfTargeted(invocation, result);
            }
            catch (Exception e)
            {
                AddExceptionToTraceIfTargeted(invocation, e);
                throw;
            }

            return result;
        }

        private void AddCallToTraceIfTargeted(IInvocation invocation, object returnValue)
        {
            if (this.DoesNotTarget(invocation))
            {
                return;
            }

            callTrace.Enqueue(callRecordFactory.CreateCallRecord(invocation, id, returnValue));
        }

        private void AddExceptionToTraceIfTargeted(IInvocation invocation, Exception exception)
        {
            if (this.DoesNotTarget(invocation))
            {
                return;
            }

            callTrace.Enqueue(callRecordFactory.CreateExceptionCallRecord(invocation, id, exception));
        }

        private readonly string id;
        private readonly CallTrace<CallRecord> callTrace;
        private readonly CallRecordFactory callRecordFactory;
    }
}
