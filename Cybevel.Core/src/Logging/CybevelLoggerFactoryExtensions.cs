/*
 * Adds an ApplicationLoggerProvider to an existing ILoggerFactory and returns the factory for
 * chaining.
 */
using Microsoft.Extensions.Logging;
using Cybevel.Core.Logging;

namespace Cybevel.Core.Logging;

public static class CybevelLoggerFactoryExtensions
{
    public static ILoggerFactory AddApplicationLogger(this ILoggerFactory factory)
    {
        factory.AddProvider(new ApplicationLoggerProvider());
        return factory;
    }
}
