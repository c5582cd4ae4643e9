using Castle.DynamicProxy;
using System.Linq;

namespace Cybevel.Core.Proxy
{
    internal static class TargetedInterceptorExtensions
    {
        /// <summary>
        ///    Returns true if the targeted interceptor does not target the invocation
        /// </summary>
        public static bool DoesNotTarget(this ITargetedInterceptor targetedInterceptor, IInvocation invocation)
        {
            // Null TargetCalls means every method is targeted. Matching is by method name only,
            // with default case-sensitive string equality.
            return targetedInterceptor.TargetCalls != null
                && !targetedInterceptor.TargetCalls.Contains(invocation.Method.Name);
        }
    }
}
