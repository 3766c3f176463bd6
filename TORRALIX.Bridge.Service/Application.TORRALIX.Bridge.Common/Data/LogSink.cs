/*
 * Routes all host logging into one process-wide logger. Each call becomes a LogEntry pushed
 * through LogEntries, and the event name's prefix is kept as a facility in a shared set.
 */
using Application.TORRALIX.Bridge.Common.Logging;
using Application.TORRALIX.Common;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.Specialized;

namespace Application.TORRALIX.Bridge.Common.Data;

public sealed class LogSink : ILogger
{
    public static LogSink _Instance { get => lazy.Value; }

    private static readonly Lazy<LogSink> lazy = new(() => new LogSink());

    private static readonly ConcurrentDictionary<string, object?> _facilities = new();

    public readonly ObservableProperty<LogEntry> LogEntries;

    /// <summary>
    /// Returns a snapshot copy, so callers can enumerate it while new facilities are being added.
    /// </summary>
    public static IReadOnlyList<string> _Facilities => _facilities.Keys.ToList();

    private LogSink()
    {
        LogEntries = new ObservableProperty<LogEntry>();
    }

    /// <summary> Does Nothing. </summary>
    public IDisposable? BeginScope<TState>(TState state)
    {
        return null;
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return true;
    }

    public void LogRange(List<LogEntry> entries)
    {
        entries.ForEach(LogEntries.Notify);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string>? formatter)
    {
        // For example, event name "Api: started" records facility "Api". TryAdd ignores repeated
        // names.
        if (!string.IsNullOrEmpty(eventId.Name))
            _facilities.TryAdd(eventId.Name.Split(':')[0].Trim(), null);

        // The text comes from the state's ToString, not from the formatter.
        var entry = new LogEntry(state?.ToString(), eventId, logLevel, exception);
        LogEntries.Notify(entry);
    }
}
