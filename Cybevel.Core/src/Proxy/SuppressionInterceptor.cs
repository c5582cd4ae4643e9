/*
 * Swallows targeted calls so the target never runs: async calls get a completed task and
 * synchronous calls a null return value. Calls outside TargetCalls proceed normally, and a null
 * list targets every call. Targeted methods that return Task<TResult> are not supported and throw
 * NotSupportedException.
 */
using Castle.DynamicProxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cybevel.Core.Proxy
{
    public class SuppressionInterceptor : ITargetedInterceptor
    {
        public SuppressionInterceptor(List<string> targetCalls = null)
        {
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

            // Without Proceed the target is skipped, and the completed task lets an awaiting
            // caller continue at once.
            invocation.ReturnValue = Task.CompletedTask;
        }

        public void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            throw new NotSupportedException("Asynchronous methods with return values are not supported for call suppression.");
        }

        public void InterceptSynchronous(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            invocation.ReturnValue = null;
        }
    }
}
