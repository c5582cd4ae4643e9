/*
 * Lets async interceptors be passed straight to Castle's target-less interface proxy creation,
 * converting them into standard interceptors with ToInterceptors. The generic overload and the
 * Type-based overload do the same conversion.
 */
using Castle.DynamicProxy;
using System;

namespace Cybevel.Core.Proxy
{
    public static class ProxyGeneratorExtensions
    {
        public static TInterface CreateInterfaceProxyWithoutTarget<TInterface>(
            this IProxyGenerator proxyGenerator,
            params IAsyncInterceptor[] interceptors)
            where TInterface : class
        {
            return proxyGenerator.CreateInterfaceProxyWithoutTarget<TInterface>(interceptors.ToInterceptors());
        }

        public static object CreateInterfaceProxyWithoutTarget(
            this IProxyGenerator proxyGenerator,
            Type interfaceToProxy,
            params IAsyncInterceptor[] interceptors)
        {
            return proxyGenerator.CreateInterfaceProxyWithoutTarget(interfaceToProxy, interceptors.ToInterceptors());
        }
    }
}
