/*
 * Hands out a new ApplicationLogger per category. It holds nothing, so Dispose is empty.
 */
using Microsoft.Extensions.Logging;

namespace Cybevel.Core.Logging;

public class ApplicationLoggerProvider : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName) => new ApplicationLogger();

    public void Dispose()
    {
    }
}
