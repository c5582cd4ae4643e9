/*
 * Sends an entry at the given level as a NewLogMessage on the default WeakReferenceMessenger,
 * without going through ILogger.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Cybevel.Core.Messages;

namespace Cybevel.Core.Logging;

public class LoggingService : ILoggingService
{
    public void Log(ELogLevel logLevel, string logMessage)
    {
        WeakReferenceMessenger.Default.Send(new NewLogMessage(new Log(logLevel, logMessage)));
    }
}
