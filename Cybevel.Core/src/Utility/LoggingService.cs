/*
 * Logs by wrapping level and message in a Log entry and broadcasting it as a NewLogMessage through
 * the default weak-reference messenger.
 */
using Cybevel.Core.Messages;
using Cybevel.Core.Utility;
using CommunityToolkit.Mvvm.Messaging;

namespace Cybevel.Core.Utility;

public interface ILoggingService
{
    void Log(ELogLevel logLevel, string logMessage);
}

public class LoggingService : ILoggingService
{
    public void Log(ELogLevel logLevel, string logMessage)
    {
        WeakReferenceMessenger.Default.Send(new NewLogMessage(new Log(logLevel, logMessage)));
    }
}
