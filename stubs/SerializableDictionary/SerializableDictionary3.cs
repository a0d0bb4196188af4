// Stand-in for SerializableDictionary<TKey, TValue, TValueStorage> (Serializable Dictionary asset): a Dictionary whose values Unity serializes through a storage wrapper.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue, TValueStorage> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    where TValueStorage : SerializableDictionary.Storage<TValue>, new()
{
    [SerializeField] List<TKey> m_Keys = new List<TKey>();
    [SerializeField] List<TValueStorage> m_Values = new List<TValueStorage>();

    public void OnBeforeSerialize()
    {
        m_Keys.Clear();
        m_Values.Clear();
        foreach (var pair in this) { m_Keys.Add(pair.Key); m_Values.Add(new TValueStorage { data = pair.Value }); }
    }

    public void OnAfterDeserialize()
    {
        Clear();
        for (int i = 0; i < m_Keys.Count && i < m_Values.Count; i++) this[m_Keys[i]] = m_Values[i] != null ? m_Values[i].data : default;
    }
}
