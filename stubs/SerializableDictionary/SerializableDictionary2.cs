// Stand-in for SerializableDictionary<TKey, TValue> (Serializable Dictionary asset): a Dictionary whose entries Unity serializes as key and value lists.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField] List<TKey> m_Keys = new List<TKey>();
    [SerializeField] List<TValue> m_Values = new List<TValue>();

    public void OnBeforeSerialize()
    {
        m_Keys.Clear();
        m_Values.Clear();
        foreach (var pair in this) { m_Keys.Add(pair.Key); m_Values.Add(pair.Value); }
    }

    public void OnAfterDeserialize()
    {
        Clear();
        for (int i = 0; i < m_Keys.Count && i < m_Values.Count; i++) this[m_Keys[i]] = m_Values[i];
    }
}
