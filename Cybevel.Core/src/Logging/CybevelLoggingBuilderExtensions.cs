/*
 * Registers ApplicationLoggerProvider as a singleton ILoggerProvider in the builder's services, so
 * the host's logger factory uses it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Cybevel.Core.Logging;

public static class CybevelLoggingBuilderExtensions
{
    public static ILoggingBuilder AddApplicationLogger(this ILoggingBuilder builder)
    {
        builder.Services.AddSingleton<ILoggerProvider, ApplicationLoggerProvider>();
        return builder;
    }
}
