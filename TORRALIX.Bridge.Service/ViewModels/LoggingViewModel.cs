using System.Collections.ObjectModel;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Logging;

namespace Application.TORRALIX.Bridge.Service.ViewModels;

/// <summary>The latest entries of the <see cref="LogSink"/>, for the Log page.</summary>
public sealed class LoggingViewModel : IDisposable
{
    private const int MAX_ENTRIES = 1000;

    private readonly IDisposable m_subscription;

    /// <summary>Raises CollectionChanged with each new entry; entries arrive from many threads, one at a time.</summary>
    public ObservableCollection<LogEntry> LogEntries { get; } = new();

    public LoggingViewModel(LogSink logSink)
    {
        m_subscription = logSink.LogEntries.Subscribe(entry =>
        {
            // Entries come from several threads, so the add and the trim happen under one lock;
            // readers of the collection must take the same lock. CollectionChanged is raised on
            // the logging thread.
            lock (LogEntries)
            {
                LogEntries.Add(entry);
                // Keeps the newest 1000: the 1001st entry removes the oldest.
                if (LogEntries.Count > MAX_ENTRIES)
                {
                    LogEntries.RemoveAt(0);
                }
            }
        });
    }

    public void Dispose()
    {
        m_subscription.Dispose();
    }
}
