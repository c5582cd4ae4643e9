namespace Cybevel.Core.Logging
{
    /// <summary>
    /// Manages diagnostic information and calls.
    /// </summary>
    public interface ILoggingService
    {
        /// <summary>
        /// Logs a message with the given log level.
        /// </summary>
        void Log(ELogLevel logLevel, string logMessage);
    }
}
