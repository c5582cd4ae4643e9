/*
 * Records the arguments of intercepted calls into a shared CallTrace, then lets each call run. The
 * synchronous entry point and both asynchronous ones (with and without a result) do the same two
 * steps in the same order: add a record if the targeting check accepts the call, then Proceed.
 * Records are built by a CallRecordFactory that each instance creates for itself.
 */
using Castle.DynamicProxy;
using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Core.Proxy
{
    /// <summary>
    /// Interceptor class to record the arguments passed to class methods.
    /// </summary>
    public class ArgumentRecordingInterceptor : ITargetedInterceptor, IAsyncInterceptor
    {
        private readonly string id;
        private readonly CallTrace<CallArgumentsRecord> argumentsTrace;
        private readonly CallRecordFactory callRecordFactory;

        public ArgumentRecordingInterceptor(string id, CallTrace<CallArgumentsRecord> argumentsTrace, List<string>? targetCalls = null)
        {
            this.id = id;
            this.argumentsTrace = argumentsTrace;
            // ToList makes a new list, so later changes to the caller's list do not change
            // TargetCalls; a null argument leaves it null.
            TargetCalls = targetCalls != null ? targetCalls.ToList() : null;
            callRecordFactory = new CallRecordFactory();
        }

        public IReadOnlyList<string>? TargetCalls { get; private set; }

        public void InterceptAsynchronous(IInvocation invocation)
        {
            AddCallToTraceIfTargeted(invocation);
            // Recording happens before Proceed, so a record is added even when the call itself
            // then throws.
            invocation.Proceed();
        }

        public void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            AddCallToTraceIfTargeted(invocation);
            invocation.Proceed();
        }

        public void InterceptSynchronous(IInvocation invocation)
        {
            AddCallToTraceIfTargeted(invocation);
            invocation.Proceed();
        }

        private void AddCallToTraceIfTargeted(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                return;
            }

            // Each record is built with this interceptor's id alongside the invocation.
            argumentsTrace.Enqueue(callRecordFactory.CreateCallArgumentsRecord(invocation, id));
        }
    }
}
