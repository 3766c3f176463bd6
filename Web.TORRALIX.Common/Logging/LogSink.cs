using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Application.TORRALIX.Common;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.Logging;

/// <summary>
/// Thread-safe singleton log sink that holds log entries in memory
/// </summary>
public sealed class LogSink : ILogger {
    
    // Thread-safe singleton using Lazy<T>
    private static readonly Lazy<LogSink> lazy = new(() => new LogSink());

    // Concurrent dictionary keyed by facility, the part of the event name before its colon
    private static readonly ConcurrentDictionary<string, object?> _facilities = new();

    public readonly ObservableProperty<LogEntry> LogEntries = new();

    private LogSink () { }

    /// <summary>
    /// Gets the singleton instance of LogSink
    /// </summary>
    public static LogSink _Instance => lazy.Value;

    public static IReadOnlyList<string> _Facilities => _facilities.Keys.ToList();

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull {
        return null;
    }

    /// <summary>
    /// Every level is accepted, so all entries reach the sink.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) {
        return true;
    }

    /// <summary>
    /// Logs a message with the specified parameters
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) {
        // The facility is the event name's text before the first colon, trimmed: "Db : open" gives
        // "Db". A name without a colon is its own facility.
        if (!string.IsNullOrEmpty(eventId.Name)) {
            _facilities.TryAdd(eventId.Name.Split(':')[0].Trim(), null);
        }
        // The message is the state's ToString, not the formatter's output.
        LogEntry logEntry = new(state?.ToString()!, eventId, logLevel, exception);
        LogEntries.Notify(logEntry);
    }
}
