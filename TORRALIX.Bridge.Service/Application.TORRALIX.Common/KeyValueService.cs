/*
 * Thread-safe store of values under string keys, each kept in a reactive holder so callers can
 * watch a key. Every method goes through GetValue, which creates an empty holder on first use.
 * Reading or subscribing before any write therefore works, and later writes reach those
 * subscribers.
 */
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;

namespace Application.TORRALIX.Common
{
    public sealed class KeyValueService : ISingletonService
    {
        private readonly ConcurrentDictionary<string, ReactiveValue> m_keyValuePairs = new();

        public void SetValue<T>(string key, T value)
        {
            var reactiveValue = GetValue(key);
            reactiveValue.Value = value!;
            reactiveValue.Type = typeof(T).FullName!;
        }

        /// <summary>
        /// Returns false for a missing or null value and for a type mismatch. For example, a stored
        /// int read as long fails, while the same value read as object succeeds.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            value = default!;
            var reactiveValue = GetValue(key);

            if (reactiveValue.Value == null || !typeof(T).IsAssignableFrom(reactiveValue.Value.GetType()))
            {
                return false;
            }

            value = (T)reactiveValue.Value;

            return true;
        }

        public IDisposable Subscribe(string key, Action<object> action)
        {
            var reactiveValue = GetValue(key);
            // WhenAnyValue emits the current value at once, which is null for a key that was never
            // set.
            return reactiveValue.WhenAnyValue(x => x.Value).Subscribe(action);
        }

        public IDisposable Subscribe<T>(string key, Action<T> action)
        {
            var reactiveValue = GetValue(key);
            // Null values and values not assignable to T are filtered out before the cast.
            return reactiveValue.WhenAnyValue(x => x.Value).Where(x => x != null && typeof(T).IsAssignableFrom(x.GetType())).Select(x => (T)x).Subscribe(action);
        }

        private ReactiveValue GetValue(string key)
        {
            // If two threads add the same key at once, both get the single holder the dictionary
            // keeps.
            return m_keyValuePairs.GetOrAdd(key, new ReactiveValue());
        }

        private sealed class ReactiveValue : ReactiveObjectBase
        {
            [ReactiveUI.Fody.Helpers.Reactive]
            public string Type { get; set; } = null!;

            [ReactiveUI.Fody.Helpers.Reactive]
            public object Value { get; set; } = null!;
        }
    }
}
