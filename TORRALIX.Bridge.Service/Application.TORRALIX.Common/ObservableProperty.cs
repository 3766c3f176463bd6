/*
 * Minimal observable that pushes values to its current observers, using a concurrent dictionary as
 * a set of subscribers. Subscribe returns a handle whose disposal removes that observer. Notify
 * can be called only inside the assembly and delivers each non-null value synchronously to every
 * registered observer.
 */
using System;
using System.Collections.Concurrent;

namespace Application.TORRALIX.Common
{
    public class ObservableProperty<T> : IObservable<T>
    {
        private readonly ConcurrentDictionary<IObserver<T>, object> m_subscribers = new ConcurrentDictionary<IObserver<T>, object>();

        internal void Notify(T value)
        {
            if (value == null)
            {
                return;
            }

            // Keys returns a snapshot, so an observer may unsubscribe during delivery without
            // disturbing the loop.
            foreach (var subscriber in m_subscribers.Keys)
            {
                subscriber.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> subscriber)
        {
            // Subscribing the same observer twice keeps one entry, so it still receives each value
            // once, and disposing either handle removes it.
            m_subscribers.TryAdd(subscriber, null!);

            return new ObservablePropertyHandle(this, subscriber);
        }

        private void RemoveObserver(IObserver<T> subscriber)
        {
            m_subscribers.TryRemove(subscriber, out _);
        }

        private class ObservablePropertyHandle : IDisposable
        {
            private bool m_disposed;
            private readonly IObserver<T> m_subscriber;
            private readonly ObservableProperty<T> m_parent;

            public ObservablePropertyHandle(ObservableProperty<T> parent, IObserver<T> subscriber)
            {
                m_parent = parent;
                m_subscriber = subscriber;
            }

            public void Dispose()
            {
                if (!m_disposed)
                {
                    m_parent.RemoveObserver(m_subscriber);
                }

                m_disposed = true;
            }
        }
    }
}
