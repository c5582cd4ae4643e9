/*
 * Dispatches each proxied call to the first interceptor in its list that claims the method, where
 * a null TargetCalls matches every method and any other list must contain the method name. List
 * order decides precedence, so an interceptor with null TargetCalls placed early hides every later
 * one. A call that no interceptor claims proceeds to the target.
 */
using Castle.DynamicProxy;
using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Core.Proxy
{
    public class RoutingInterceptor : IAsyncInterceptor
    {
        public RoutingInterceptor(IEnumerable<ITargetedInterceptor> interceptors)
        {
            // Copied once, so the sequence is enumerated a single time and the order is fixed at
            // construction.
            this.interceptors = interceptors.ToList();
        }

        public void InterceptAsynchronous(IInvocation invocation)
        {
            var interceptor = FindInterceptor(invocation);

            if (interceptor != null)
            {
                interceptor.InterceptAsynchronous(invocation);
            }
            else
            {
                invocation.Proceed();
            }
        }

        public void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            var interceptor = FindInterceptor(invocation);

            if (interceptor != null)
            {
                interceptor.InterceptAsynchronous<TResult>(invocation);
            }
            else
            {
                invocation.Proceed();
            }
        }

        public void InterceptSynchronous(IInvocation invocation)
        {
            var interceptor = FindInterceptor(invocation);

            if (interceptor != null)
            {
                interceptor.InterceptSynchronous(invocation);
            }
            else
            {
                invocation.Proceed();
            }
        }

        private IAsyncInterceptor FindInterceptor(IInvocation invocation)
        {
            foreach (var interceptor in interceptors)
            {
                if (CallTargetedByInterceptor(invocation, interceptor))
                {
                    return interceptor;
                }
            }

            return null;
        }

        private bool CallTargetedByInterceptor(IInvocation invocation, ITargetedInterceptor interceptor)
        {
            // Matching is by method name only, so all overloads of a name share the same
            // targeting.
            return interceptor.TargetCalls == null
                || interceptor.TargetCalls.Contains(invocation.Method.Name);
        }

        private readonly List<ITargetedInterceptor> interceptors;
    }
}
