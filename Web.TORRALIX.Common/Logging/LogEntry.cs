using Microsoft.Extensions.Logging;

namespace Web.TORRALIX.Common.Logging;

/// <summary>
/// Represents a single log entry with all relevant information
/// </summary>
public class LogEntry {

    public LogEntry (string message, EventId eventId, LogLevel logLevel, Exception? exception) {
        Message = message;
        EventId = eventId;
        LogLevel = logLevel;
        Exception = exception;
        // The id is cast straight to LogType. Ids with no matching member still give an unnamed
        // enum value.
        Type = (LogType) eventId.Id;
        // Names follow "Facility:EventName", so "Db: Query" gives Facility "Db" and EventName
        // "Query". With no colon only Facility is set, text after a second colon is dropped, and a
        // null name leaves both null.
        string?[] eventIdNameSplit = eventId.Name?.Split(':') ?? [];
        if (eventIdNameSplit.Length > 0) {
            Facility = eventIdNameSplit[0]?.Trim();
        }
        if (eventIdNameSplit.Length > 1) {
            EventName = eventIdNameSplit[1]?.Trim();
        }
        // Runs last, since parsing reads Message, which is assigned above.
        if (Type == LogType.TimeSeries) {
            ParseTimeSeriesValue();
        }
    }

    /// <summary>
    /// Timestamp when the log entry was created
    /// </summary>
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;

    /// <summary>
    /// The type or category of the log entry
    /// </summary>
    public LogType Type { get; init; }

    /// <summary>
    /// Numeric value associated with time series entries; parsed from the Message when LogType is TimeSeries
    /// </summary>
    public double? Value { get; set; }

    /// <summary>
    /// The log message text
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// The event ID containing both numeric and named identifiers
    /// </summary>
    public EventId EventId { get; init; }

    /// <summary>
    /// Which facility this log belongs to
    /// </summary>
    public string? Facility { get; init; }

    /// <summary>
    /// The log level (Information, Warning, Error, etc.)
    /// </summary>
    public LogLevel LogLevel { get; init; }

    /// <summary>
    /// The name of the event.
    /// </summary>
    public string? EventName { get; init; }

    /// <summary>
    /// Any exception associated with this log entry
    /// </summary>
    public Exception? Exception { get; init; }

    /// <summary>
    /// Parses numeric time series values from the Message string and sets the Value property.
    /// </summary>
    private void ParseTimeSeriesValue () {
        try {
            if (Message == null || !Message.Contains("value:")) { return; }
            // Only the text between the first and second "value:" is parsed, so "latency value:
            // 12.5" gives 12.5. Any trailing text or a culture-specific decimal separator makes
            // TryParse fail, and Value stays null.
            string[] parts = Message.Split("value:");
            if (parts.Length <= 1) { return; }
            string valuePart = parts[1].Trim();
            if (double.TryParse(valuePart, out double parsedValue)) {
                Value = parsedValue;
            }
        } catch {
            // Silently fail
        }
    }
    public override string ToString () {
        return $"{Timestamp} {LogLevel}: {Message}";
    }

}
