namespace Web.TORRALIX.Common.Logging;

/// <summary>The kind of a log entry, carried as the <see cref="Microsoft.Extensions.Logging.EventId.Id"/> of its event.</summary>
public enum LogType
{
	/// <summary>
	/// These numbers travel as EventId.Id, so changing one changes what readers of entries receive.
	/// </summary>
	Default = 0,
	Process = 1,

	/// <summary>A measurement: the message ends in <c>value: {number}</c>.</summary>
	TimeSeries = 2
}
