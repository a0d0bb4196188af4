using System;
using System.Collections.Generic;
using UnityEngine;

namespace Custom.SerializableDictionary
{
    /// <summary>
    /// A dictionary that Unity can serialize: its entries are kept as a key list and a value list.
    /// </summary>
    [Serializable]
    public class SerializableDictionaryGeneric<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> _keys = new List<TKey>();
        [SerializeField] private List<TValue> _values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            _keys.Clear();
            _values.Clear();
            foreach (var pair in this)
            {
                _keys.Add(pair.Key);
                _values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (int i = 0; i < Math.Min(_keys.Count, _values.Count); i++)
            {
                this[_keys[i]] = _values[i];
            }
        }
    }
}
