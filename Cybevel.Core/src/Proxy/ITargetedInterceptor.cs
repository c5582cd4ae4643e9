using System.Collections.Generic;
using Castle.DynamicProxy;

namespace Cybevel.Core.Proxy
{
    /// <summary>
    /// A <see cref="IAsyncInterceptor"/> targeting specific calls by their target name.
    /// </summary>
    public interface ITargetedInterceptor : IAsyncInterceptor
    {
        /// <summary>
        /// Gets the list of calls this interceptor should target. If empty, the
        /// interceptor treats all calls as "targeted".
        /// </summary>
        public IReadOnlyList<string> TargetCalls { get; }
    }
}
