/*
 * Wraps a non-generic OrderedDictionary, which keeps entries in insertion order and allows lookup
 * by key or by position, behind one lock object. Every public member holds that lock for its whole
 * body. Values come back typed through pattern matching, so an entry whose stored object is null
 * or not a TValue reads as default. Key and value snapshots are returned as immutable arrays or
 * ephemeral buffers, built while the lock is held, so later changes do not show in them.
 */
using Daldatra.Shared.Primitives.Buffers;
using Daldatra.Shared.Primitives.Helpers;
using System.Collections;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Daldatra.Shared.Primitives.Collections;

// This is an incomplete implementation of a thread-safe OrderedDictionary
public class ConcurrentOrderedDictionary<TKey, TValue>
{
    private readonly OrderedDictionary _dictionary;
    private readonly object _lock = new();

    public ConcurrentOrderedDictionary()
    {
        _dictionary = [];
    }

    public ConcurrentOrderedDictionary(IEqualityComparer keyComparer)
    {
        _dictionary = new OrderedDictionary(keyComparer);
    }

    public int Count
    {
        get
        {
            lock (_lock)
            {
                return _dictionary.Count;
            }
        }
    }

    public ImmutableArray<TKey> Keys
    {
        get
        {
            lock (_lock)
            {
                // OfType drops elements that are not TKey, and keys are never null because every
                // writer guards them.
                return _dictionary.Keys.OfType<TKey>().ToImmutableArray();
            }
        }
    }
    public ImmutableArray<TValue> Values
    {
        get
        {
            lock (_lock)
            {
                // OfType also drops null values, so this array can be shorter than Count and its
                // positions need not line up with Keys.
                return _dictionary.Values.OfType<TValue>().ToImmutableArray();
            }
        }
    }

    public TValue this[TKey key]
    {
        get
        {
            Guard.IsNotNull(key);

            lock (_lock)
            {
                // OrderedDictionary returns null for a missing key, so a missing key and a stored
                // null both read as default.
                var val = _dictionary[key];
                if (val is TValue typedValue)
                {
                    return typedValue;
                }
                else
                {
                    return default(TValue);
                }
            }
        }
        set
        {
            Guard.IsNotNull(key);

            lock (_lock)
            {
                _dictionary[key] = value;
            }
        }
    }

    public TValue this[int index]
    {
        get
        {
            // Negative indexes are rejected here, and an index at or past Count throws from
            // OrderedDictionary itself.
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));

            lock (_lock)
            {
                var val = _dictionary[index];
                if (val is TValue typedValue)
                {
                    return typedValue;
                }
                else
                {
                    return default(TValue);
                }
            }
        }
        set
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));

            lock (_lock)
            {
                // Replaces only the value at that position, and the key and the order stay as they
                // were.
                _dictionary[index] = value;
            }
        }
    }

    public AddOrUpdateResult AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
    {
        Guard.IsNotNull(key);

        // Both factories run while the lock is held, so other callers wait for them, and if a
        // factory throws, nothing is stored.
        lock (_lock)
        {
            // A missing key reads as null like a stored null does, so presence is checked apart.
            if (_dictionary.Contains(key))
            {
                _dictionary[key] = updateValueFactory(key, (TValue)_dictionary[key]!);
                return AddOrUpdateResult.Updated;
            }
            else
            {
                _dictionary.Add(key, addValueFactory(key));
                return AddOrUpdateResult.Added;
            }
        }
    }

    public AddOrUpdateResult AddOrUpdate(TKey key, TValue addValue, Func<TKey, TValue, TValue> updateValueFactory)
    {
        // The fixed addValue is wrapped in a factory that ignores the key.
        return AddOrUpdate(key, _ => addValue, updateValueFactory);
    }

    public void Clear()
    {
        lock (_lock)
        {
            _dictionary.Clear();
        }
    }

    public bool ContainsKey(TKey key)
    {
        Guard.IsNotNull(key);

        lock (_lock)
        {
            return _dictionary.Contains(key);
        }
    }

    public IEphemeralBuffer<TKey> GetKeys()
    {
        lock (_lock)
        {
            var keys = new EphemeralBuffer<TKey>(_dictionary.Keys.Count);
            _dictionary.Keys.CopyTo(keys.BackingArray, 0);
            return keys;
        }
    }

    public IEphemeralBuffer<TValue> GetValues()
    {
        lock (_lock)
        {
            var values = new EphemeralBuffer<TValue>(_dictionary.Values.Count);
            _dictionary.Values.CopyTo(values.BackingArray, 0);
            return values;
        }
    }

    public void Insert(int index, TKey key, TValue value)
    {
        Guard.IsNotNull(key);

        lock (_lock)
        {
            _dictionary.Insert(index, key, value);
        }
    }

    public IEphemeralBuffer<TValue> RemoveAll()
    {
        lock (_lock)
        {
            // GetValues takes the same lock again, and Monitor locks are reentrant on one thread,
            // so this does not block. No other caller can write between the snapshot and the
            // clear.
            var values = GetValues();
            _dictionary.Clear();
            return values;
        }
    }

    public IEphemeralBuffer<TValue> RemoveRange(int index, int count)
    {
        if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));

        lock (_lock)
        {
            // The index must be below Count, so any index throws on an empty dictionary.
            if (index > _dictionary.Count - 1) throw new ArgumentOutOfRangeException(nameof(index));

            // count is clamped to the entries that are left, so with 5 entries, index 3 and count
            // 10, two entries are removed.
            var removeCount = Math.Min(count, _dictionary.Count - index);
            var values = new EphemeralBuffer<TValue>(removeCount);
            for (var i = 0; i < removeCount; i++)
            {
                if (_dictionary[index] is TValue typedValue)
                {
                    values.BackingArray[i] = typedValue;
                }
                // Removal always happens at the same index because each RemoveAt shifts later
                // entries down. An entry holding null is removed but leaves default in its buffer
                // slot.
                _dictionary.RemoveAt(index);
            }

            return values;
        }
    }

    public bool TryAdd(TKey key, TValue value)
    {
        Guard.IsNotNull(key);

        lock (_lock)
        {
            try
            {
                // Add throws on a duplicate key, and the catch turns that, or any other exception,
                // into false.
                _dictionary.Add(key, value);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public bool TryGetValue(TKey key, [NotNullWhen(true)] out TValue value)
    {
        Guard.IsNotNull(key);

        lock (_lock)
        {
            // A missing key and a stored null both give false.
            if (_dictionary[key] is TValue typedValue)
            {
                value = typedValue;
                return true;
            }
            else
            {
                value = default!;
                return false;
            }
        }
    }

    public bool TryRemove(TKey key, [NotNullWhen(true)] out TValue value)
    {
        Guard.IsNotNull(key);

        lock (_lock)
        {
            var val = _dictionary[key];
            if (val is TValue typedValue)
            {
                value = typedValue;
                // The entry is removed only when its stored value is a TValue, so a stored null
                // stays in place and false is returned.
                _dictionary.Remove(key);
                return true;
            }
            else
            {
                value = default!;
                return false;
            }
        }
    }

    public bool TryRemoveAt(int index, [NotNullWhen(true)] out TValue value)
    {
        lock (_lock)
        {
            try
            {
                // An index out of range, negative included, throws here and is turned into false.
                var val = _dictionary[index];
                if (val is TValue typedValue)
                {
                    value = typedValue;
                    _dictionary.RemoveAt(index);
                    return true;
                }
                else
                {
                    value = default!;
                    return false;
                }
            }
            catch
            {
                value = default!;
                return false;
            }
        }
    }
}
