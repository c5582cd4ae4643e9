/*
 * An ILogger that maps Microsoft.Extensions.Logging levels onto ELogLevel and sends each formatted
 * entry as a NewLogMessage on the default WeakReferenceMessenger. It does not support scopes, and
 * it reports every level as enabled.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using System;
using Cybevel.Core.Messages;

namespace Cybevel.Core.Logging;

public class ApplicationLogger : ILogger
{
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        // A null scope makes a using block around BeginScope do nothing.
        return null;
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return true;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        // Trace folds into Debug and Critical into Error. LogLevel.None matches no case, so such
        // calls are dropped, and the formatter runs only for matched levels.
        switch (logLevel)
        {
            case LogLevel.Trace or LogLevel.Debug:
                WeakReferenceMessenger.Default.Send(new NewLogMessage(new Log(ELogLevel.Debug, formatter(state, exception))));
                break;
            case LogLevel.Information:
                WeakReferenceMessenger.Default.Send(new NewLogMessage(new Log(ELogLevel.Info, formatter(state, exception))));
                break;
            case LogLevel.Warning:
                WeakReferenceMessenger.Default.Send(new NewLogMessage(new Log(ELogLevel.Warning, formatter(state, exception))));
                break;
            case LogLevel.Error or LogLevel.Critical:
                WeakReferenceMessenger.Default.Send(new NewLogMessage(new Log(ELogLevel.Error, formatter(state, exception))));
                break;
        }
    }
}
