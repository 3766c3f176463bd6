/*
 * Log record built from a logger's message, event id, level and exception. The event id number is
 * cast to LogType, and the event id name is split on ':' into a facility and an event name. For
 * time-series entries, a numeric Value is parsed from the message text.
 */
using Microsoft.Extensions.Logging;

using Application.TORRALIX.Bridge.Common.Logging;
using Web.TORRALIX.Common.Logging;

namespace Application.TORRALIX.Bridge.Common.Logging;

public class LogEntry
{
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
    public LogType Type { get; init; }
    public double? Value { get; set; }
    public string Message { get; init; }
    public EventId EventId { get; init; }
    public string Facility { get; init; }
    public LogLevel LogLevel { get; init; }
    public string EventName { get; init; }
    public Exception? Exception { get; init; }

    public LogEntry(string message, EventId eventId, LogLevel logLevel, Exception? exception)
    {
        Message = message;
        EventId = eventId;
        LogLevel = logLevel;
        Exception = exception;
        Type = (LogType)eventId.Id;

        // For example, the name "Net: Latency" gives Facility "Net" and EventName "Latency". A
        // null name leaves both null, and a name without ':' sets only Facility.
        var parts = eventId.Name?.Split(':');
        if (parts is not null && parts.Length > 0)
            Facility = parts[0].Trim();
        if (parts is not null && parts.Length > 1)
            EventName = parts[1].Trim();

        if (Type == LogType.TimeSeries)
            ParseTimeSeriesValue();
    }

    /// <summary>
    /// Takes the text between the first and the second "value:", so "rtt value: 12.5" gives 12.5.
    /// If the text cannot be parsed, Value stays null. double.TryParse uses the current culture,
    /// and any exception is swallowed.
    /// </summary>
    private void ParseTimeSeriesValue()
    {
        try
        {
            if (Message?.Contains("value:") is true)
            {
                var valueParts = Message.Split("value:");
                if (valueParts.Length > 1)
                {
                    var valueStr = valueParts[1].Trim();
                    if (double.TryParse(valueStr, out double parsedValue))
                        Value = parsedValue;
                }
            }
        }
        catch { }
    }

    public override string ToString()
    {
        return $"{Timestamp} {LogLevel}: {Message}";
    }
}
