/*
 * Returns the one shared LogSink for every category name, whatever the category is.
 */
using Microsoft.Extensions.Logging;

namespace Web.TORRALIX.Common.Logging;

public sealed class LogSinkProvider : ILoggerProvider {

    public ILogger CreateLogger (string categoryName) {
        return LogSink._Instance;
    }

    public void Dispose () { }

}
