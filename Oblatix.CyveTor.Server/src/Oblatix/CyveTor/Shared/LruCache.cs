/*
 * Keeps a dictionary from each key to its node in a linked list ordered from most to least
 * recently used, and takes one lock for every operation. TryGetValue, and the helpers built on it,
 * move a hit to the front and expire a stale entry on the way. The setter evicts from the back
 * when the cache is full. Evictions, expirations and Remove all go through RemoveNode, which keeps
 * the dictionary and the list in step and calls the removal callback while still holding the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// A dictionary of at most capacity entries (no limit when null); adding to a full one drops
    /// the least recently used entry. With maxAge, an entry set longer ago than that counts as
    /// gone. Safe for use from several threads.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Null means unbounded: comparing a count with a null int? is false, so the setter never
        /// evicts.
        /// </summary>
        private readonly int? _capacity;
        private readonly TimeSpan? _maxAge;
        private readonly Action<TKey, TValue> _removed;
        /// <summary>
        /// Lets a hit find its list node in constant time, so moving or removing it needs no
        /// search.
        /// </summary>
        private readonly Dictionary<TKey, LinkedListNode<Entry>> _entries;
        /// <summary>
        /// The front holds the most recently read or set entry, and Last is the next to be evicted.
        /// </summary>
        private readonly LinkedList<Entry> _order = new LinkedList<Entry>();

        public LruCache(int capacity) : this(capacity, null, null, null)
        {
        }

        /// <summary>
        /// removed, when given, is called for each entry dropped or expired.
        /// </summary>
        public LruCache(int? capacity, TimeSpan? maxAge, IEqualityComparer<TKey> comparer, Action<TKey, TValue> removed)
        {
            _capacity = capacity;
            _maxAge = maxAge;
            _removed = removed;
            _entries = new Dictionary<TKey, LinkedListNode<Entry>>(comparer);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_syncRoot)
            {
                if (!_entries.TryGetValue(key, out var node) || Expired(node))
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

        public TValue GetValueOrDefault(TKey key)
        {
            return TryGetValue(key, out var value) ? value : default;
        }

        /// <summary>
        /// Counts as a read, so it refreshes the entry's position and can expire it.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            return TryGetValue(key, out _);
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (_syncRoot)
                {
                    // Replacing a key drops its old node without calling removed. It also skips
                    // eviction, because the count does not grow.
                    if (_entries.Remove(key, out var existing))
                    {
                        _order.Remove(existing);
                    }
                    else if (_entries.Count >= _capacity)
                    {
                        // Full, so the least recently used entry goes. For example, with capacity
                        // 2 and keys A then B, setting C removes A.
                        RemoveNode(_order.Last);
                    }
                    // The entry is stamped with the current UTC time, and Expired measures its age
                    // from that stamp, so setting a key again restarts its age.
                    _entries[key] = _order.AddFirst(new Entry(key, value, DateTime.UtcNow));
                }
            }
        }

        public bool Remove(TKey key)
        {
            lock (_syncRoot)
            {
                if (!_entries.TryGetValue(key, out var node))
                {
                    return false;
                }
                RemoveNode(node);
                return true;
            }
        }

        /// <summary>
        /// Returns matching keys in most-recent-first order and neither refreshes nor expires
        /// entries. The predicate runs under the lock.
        /// </summary>
        public TKey[] GetKeys(Func<TKey, TValue, bool> predicate)
        {
            lock (_syncRoot)
            {
                return _order.Where(a => predicate(a.Key, a.Value)).Select(a => a.Key).ToArray();
            }
        }

        private bool Expired(LinkedListNode<Entry> node)
        {
            // An age exactly equal to maxAge still counts as live. With maxAge 10 minutes, an
            // entry set 11 minutes ago is removed on its next read.
            if (_maxAge == null || DateTime.UtcNow - node.Value.SetUtcTime <= _maxAge)
            {
                return false;
            }
            RemoveNode(node);
            return true;
        }

        /// <summary>
        /// Must be called with the lock held. It removes the entry from both structures, then
        /// notifies the callback.
        /// </summary>
        private void RemoveNode(LinkedListNode<Entry> node)
        {
            _entries.Remove(node.Value.Key);
            _order.Remove(node);
            _removed?.Invoke(node.Value.Key, node.Value.Value);
        }

        private record Entry(TKey Key, TValue Value, DateTime SetUtcTime);
    }
}
