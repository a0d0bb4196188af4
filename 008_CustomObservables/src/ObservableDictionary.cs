/*
 * A dictionary that Unity can serialize, kept as a list of key-value pairs that raises events
 * whenever entries are added, replaced, removed or cleared. The serialized list holds the stored
 * state, and a runtime Dictionary is built from it lazily by EnsureDictionary, which every public
 * member calls first. Each mutating method writes to both the dictionary and the list so they stay
 * in step. It then raises a specific event followed by the general OnItemsChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Custom.Observables
{
    [Serializable]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public TKey Key;
        public TValue Value;

        public SerializableKeyValuePair() { }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public KeyValuePair<TKey, TValue> ToKeyValuePair() => new KeyValuePair<TKey, TValue>(Key, Value);
    }

    public class ItemUpdatedEventArgs<TKey, TValue> : EventArgs
    {
        public TKey Key { get; }
        public TValue OldValue { get; }
        public TValue NewValue { get; }

        public ItemUpdatedEventArgs(TKey key, TValue oldValue, TValue newValue)
        {
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    [Serializable]
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// The list Unity serializes. It can hold repeated keys, and in that case the first entry
        /// wins when the dictionary is built.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<TKey, TValue>> _serializedList = new List<SerializableKeyValuePair<TKey, TValue>>();
        /// <summary>
        /// This field is not serialized and has no initializer, so it starts null and is filled
        /// from the list on first use.
        /// </summary>
        private Dictionary<TKey, TValue> _dictionary;

        public event Action<KeyValuePair<TKey, TValue>> ItemAdded;
        public event Action<ItemUpdatedEventArgs<TKey, TValue>> ItemUpdated;
        public event Action<TKey> ItemRemoved;
        /// <summary>
        /// Receives the number of entries that were present before the clear.
        /// </summary>
        public event Action<int> ItemsCleared;
        /// <summary>
        /// Raised at most once per AddRange call, carrying only the keys that were newly inserted.
        /// </summary>
        public event Action<IReadOnlyCollection<KeyValuePair<TKey, TValue>>> ItemsAddedBulk;
        public event Action OnItemsChanged;

        private void EnsureDictionary()
        {
            // The dictionary is built only once, so later direct edits to _serializedList are not
            // picked up after this point.
            if (_dictionary != null)
            {
                return;
            }

            _dictionary = new Dictionary<TKey, TValue>();
            foreach (var kvp in _serializedList)
            {
                // Repeated keys keep their first value. For example, the list [(a,1),(a,2)] yields
                // a→1.
                if (!_dictionary.ContainsKey(kvp.Key))
                {
                    _dictionary.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Works as an upsert: an existing key is replaced and ItemUpdated reports the old and new
        /// values, rather than throwing as Dictionary.Add would.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            EnsureDictionary();
            if (_dictionary.ContainsKey(key))
            {
                var oldValue = _dictionary[key];
                _dictionary[key] = value;
                UpdateSerializedList(key, value);
                ItemUpdated?.Invoke(new ItemUpdatedEventArgs<TKey, TValue>(key, oldValue, value));
                OnItemsChanged?.Invoke();
            }
            else
            {
                _dictionary.Add(key, value);
                _serializedList.Add(new SerializableKeyValuePair<TKey, TValue>(key, value));
                ItemAdded?.Invoke(new KeyValuePair<TKey, TValue>(key, value));
                OnItemsChanged?.Invoke();
            }
        }

        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            EnsureDictionary();
            var added = new List<KeyValuePair<TKey, TValue>>();
            foreach (var kvp in items)
            {
                // Updates raise their events immediately, one per item, while new keys are
                // collected and announced together at the end. For example, with a already
                // present, [(a,1),(b,2),(c,3)] fires ItemUpdated and OnItemsChanged for a, then
                // ItemsAddedBulk with b and c and one more OnItemsChanged. A key repeated within
                // items is added first and then treated as an update.
                if (_dictionary.ContainsKey(kvp.Key))
                {
                    var oldValue = _dictionary[kvp.Key];
                    _dictionary[kvp.Key] = kvp.Value;
                    UpdateSerializedList(kvp.Key, kvp.Value);
                    ItemUpdated?.Invoke(new ItemUpdatedEventArgs<TKey, TValue>(kvp.Key, oldValue, kvp.Value));
                    OnItemsChanged?.Invoke();
                }
                else
                {
                    _dictionary.Add(kvp.Key, kvp.Value);
                    _serializedList.Add(new SerializableKeyValuePair<TKey, TValue>(kvp.Key, kvp.Value));
                    added.Add(kvp);
                }
            }

            if (added.Count > 0)
            {
                ItemsAddedBulk?.Invoke(added);
                OnItemsChanged?.Invoke();
            }
        }

        public bool Remove(TKey key)
        {
            EnsureDictionary();
            if (_dictionary.ContainsKey(key))
            {
                _dictionary.Remove(key);
                // Drops every list entry with this key, including repeats that the dictionary
                // skipped when it was built.
                _serializedList.RemoveAll(kvp => EqualityComparer<TKey>.Default.Equals(kvp.Key, key));
                ItemRemoved?.Invoke(key);
                OnItemsChanged?.Invoke();
                return true;
            }
            return false;
        }

        public void Clear()
        {
            EnsureDictionary();
            // The count is captured before clearing so the event can report how many entries went
            // away.
            int count = _dictionary.Count;
            _dictionary.Clear();
            _serializedList.Clear();
            ItemsCleared?.Invoke(count);
            OnItemsChanged?.Invoke();
        }

        public TValue this[TKey key]
        {
            get
            {
                EnsureDictionary();
                // A missing key throws, just as Dictionary does. The setter goes through Add, so
                // it raises the same events.
                return _dictionary[key];
            }
            set
            {
                Add(key, value);
            }
        }
        public bool ContainsKey(TKey key)
        {
            EnsureDictionary();
            return _dictionary.ContainsKey(key);
        }
        public bool TryGetValue(TKey key, out TValue value)
        {
            EnsureDictionary();
            return _dictionary.TryGetValue(key, out value);
        }
        public IEnumerable<TKey> Keys
        {
            get
            {
                EnsureDictionary();
                return _dictionary.Keys;
            }
        }
        public IEnumerable<TValue> Values
        {
            get
            {
                EnsureDictionary();
                return _dictionary.Values;
            }
        }
        public int Count
        {
            get
            {
                EnsureDictionary();
                return _dictionary.Count;
            }
        }
        public IReadOnlyDictionary<TKey, TValue> AsReadOnly()
        {
            EnsureDictionary();
            // Returns the live internal dictionary, so it reflects later changes made through this
            // object.
            return _dictionary;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { EnsureDictionary(); return _dictionary.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Linear scan that changes only the first matching entry in place. This works because the
        /// entries are class instances.
        /// </summary>
        private void UpdateSerializedList(TKey key, TValue value)
        {
            for (int i = 0; i < _serializedList.Count; i++)
            {
                if (EqualityComparer<TKey>.Default.Equals(_serializedList[i].Key, key))
                {
                    _serializedList[i].Value = value;
                    break;
                }
            }
        }
    }
}
