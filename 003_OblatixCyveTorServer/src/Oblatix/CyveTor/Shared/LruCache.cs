using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// A dictionary of at most the given number of entries; adding to a full one drops the least
    /// recently used entry.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly object _syncRoot = new object();
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _order = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LruCache(int capacity)
        {
            _capacity = capacity;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_syncRoot)
            {
                if (!_entries.TryGetValue(key, out var node))
                {
                    value = default;
                    return false;
                }
                _order.Remove(node);
                _order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (_syncRoot)
                {
                    if (_entries.Remove(key, out var existing))
                        _order.Remove(existing);
                    else if (_entries.Count >= _capacity)
                    {
                        _entries.Remove(_order.Last.Value.Key);
                        _order.RemoveLast();
                    }
                    _entries[key] = _order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
                }
            }
        }
    }
}
