using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;

namespace Application.TORRALIX.Bridge.Common.Data;

public sealed class ObservableConcurrentQueue<T> : ConcurrentQueue<T>, INotifyCollectionChanged
{
    private readonly object m_enqueueLock = new();

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    public void EnqueueAndNotify(T item)
    {
        NotifyCollectionChangedEventArgs args;
        lock (m_enqueueLock)
        {
            Enqueue(item);
            // Index taken under the enqueue lock, so concurrent callers don't report the same
            // position.
            args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, Count - 1);
        }

        if (System.Windows.Application.Current?.Dispatcher is Dispatcher dispatcher)
        {
            // Handlers run on the WPF dispatcher and this call waits for them; without a WPF
            // application they run on the caller's thread.
            dispatcher.Invoke(() => CollectionChanged?.Invoke(this, args), DispatcherPriority.ApplicationIdle);
        }
        else
        {
            CollectionChanged?.Invoke(this, args);
        }
    }
}
