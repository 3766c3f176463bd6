/*
 * Hands out the shared LogSink singleton for every logger name; disposing does nothing.
 */
using Microsoft.Extensions.Logging;

namespace Application.TORRALIX.Bridge.Common.Data;

public sealed class LogSinkProvider : ILoggerProvider
{
    public ILogger CreateLogger(string loggerName)
    {
        return LogSink._Instance;
    }

    public void Dispose()
    {
    }
}
