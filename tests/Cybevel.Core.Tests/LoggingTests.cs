/*
 * Checks that log entries become NewLogMessage sends on the default messenger, whether they are
 * written through LoggingService directly or through a framework ILogger added by
 * AddApplicationLogger. Each test creates its MessageRecorder before logging, because the recorder
 * only collects what is sent after it registers. The class joins the serialized collection because
 * that recorder listens on the process-wide default messenger.
 */
using Cybevel.Core.Logging;
using Cybevel.Core.Messages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Cybevel.Core.Tests;

[Collection(DefaultMessengerCollection.Name)]
public class LoggingTests
{
    [Fact]
    public void LoggingService_Log_SendsNewLogMessage()
    {
        using var recorder = new MessageRecorder<NewLogMessage>();

        new LoggingService().Log(ELogLevel.Warning, "Detector 2 saturated");

        var log = Assert.Single(recorder.Messages).Log;
        Assert.Equal(ELogLevel.Warning, log.Level);
        Assert.Equal("Detector 2 saturated", log.Message);
    }

    [Fact]
    public void ILogger_FromLoggingBuilder_ForwardsFormattedEntryAsNewLogMessage()
    {
        using var recorder = new MessageRecorder<NewLogMessage>();
        using var services = new ServiceCollection()
            .AddLogging(builder => builder.AddApplicationLogger())
            .BuildServiceProvider();

        // The template is formatted before it is forwarded: {Port} takes 5025, so the message
        // reads "Port 5025 busy".
        services.GetRequiredService<ILogger<LoggingTests>>().LogWarning("Port {Port} busy", 5025);

        var log = Assert.Single(recorder.Messages).Log;
        Assert.Equal(ELogLevel.Warning, log.Level);
        Assert.Equal("Port 5025 busy", log.Message);
    }

    [Theory]
    [InlineData(LogLevel.Trace, ELogLevel.Debug)]
    [InlineData(LogLevel.Information, ELogLevel.Info)]
    [InlineData(LogLevel.Critical, ELogLevel.Error)]
    [InlineData(LogLevel.None, null)]
    public void ILoggerFactory_MapsFrameworkLevels(LogLevel level, ELogLevel? expected)
    {
        using var recorder = new MessageRecorder<NewLogMessage>();
        using ILoggerFactory factory = new LoggerFactory().AddApplicationLogger();

        factory.CreateLogger("test").Log(level, "entry");

        // LogLevel.None sends nothing, so SingleOrDefault yields null to match the null row, while
        // Trace arrives as Debug and Critical as Error.
        Assert.Equal(expected, recorder.Messages.SingleOrDefault()?.Log.Level);
    }
}
