/*
 * Wraps a Dictionary behind a single lock, so each write, read, removal, clear and key snapshot
 * runs without overlapping another. Replacing a value through the indexer disposes the old value
 * if it is disposable, so the dictionary owns what it stores. Dispose disposes every disposable
 * value still held. Remove and Clear drop entries without disposing them.
 */
namespace TinyIoC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SafeDictionary<TKey, TValue> : IDisposable
    {
        private readonly object _Padlock = new object();
        private readonly Dictionary<TKey, TValue> _Dictionary = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            set
            {
                lock (this._Padlock)
                {
                    TValue current;
                    // For example, setting key K twice with disposable values disposes the first
                    // before storing the second. Reassigning the same object to its own key
                    // disposes it and then stores it again.
                    if (this._Dictionary.TryGetValue(key, out current))
                    {
                        var disposableCurrent = current as IDisposable;
                        if (disposableCurrent != null)
                        {
                            disposableCurrent.Dispose();
                        }
                    }

                    this._Dictionary[key] = value;
                }
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (this._Padlock)
            {
                return this._Dictionary.TryGetValue(key, out value);
            }
        }

        public bool Remove(TKey key)
        {
            lock (this._Padlock)
            {
                return this._Dictionary.Remove(key);
            }
        }

        public void Clear()
        {
            lock (this._Padlock)
            {
                this._Dictionary.Clear();
            }
        }

        public IEnumerable<TKey> Keys
        {
            // A copy taken under the lock, so it can be enumerated while others change the
            // dictionary.
            get { lock (this._Padlock) { return this._Dictionary.Keys.ToList(); } }
        }

        public void Dispose()
        {
            lock (this._Padlock)
            {
                // Values that aren't IDisposable are skipped, and all entries stay in the
                // dictionary afterward.
                var disposableItems =
                    from item in this._Dictionary.Values
                    where item is IDisposable
                    select item as IDisposable;

                foreach (var item in disposableItems)
                {
                    item.Dispose();
                }
            }

            // Tells the runtime not to run a finalizer for this object.
            GC.SuppressFinalize(this);
        }
    }
}
